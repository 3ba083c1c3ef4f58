using UnityEngine;

namespace RiverStrike {
// Touch controls and the mobile screen: a drag control on the left steers and throttles, the right
// target fires, the bomb button drops one bomb. In the preview the mouse stands for one touch.
public class RiverMobile : MonoBehaviour
{
    public static bool Preview;
    public static bool Active => Preview || Application.isMobilePlatform;
    public RiverGame game;
    public Vector2 Flight { get; private set; }
    public bool Fire { get; private set; }
    public bool Bomb { get; private set; }
    int steerFinger = NoFinger;
    Vector2 steerAnchor;
    bool showHelp;
    GUIStyle style;
    int clickedFrame = -1;
    const int NoFinger = int.MinValue, MouseFinger = -1;
    readonly Color cream = new(0.94f,0.94f,0.87f);
    readonly Color gold = new(1f,0.73f,0.32f);
    readonly Color ink = new(0.025f,0.075f,0.07f,0.94f);
    readonly Color muted = new(0.61f,0.74f,0.68f);
    readonly RiverFlightCue shoreCue = new();
    string L(string tr,string en){return game.L(tr,en);}

    // The flight screen in logical units: left drag control, right fire target, bomb button.
    Rect FlightArea(out float scale){return RiverScreenLayout.Flight(Screen.safeArea,Screen.height,out scale);}
    static Rect LeftControl(Rect area){return new Rect(16,area.height-176,160,160);}
    static Rect FireTarget(Rect area){return new Rect(area.width-176,area.height-176,160,160);}
    static Rect BombButton(Rect area){return new Rect(area.width-272,area.height-96,80,80);}

    public void Sample()
    {
        Bomb=false;Fire=false;
        if(!game||game.State!=FlightState.Flying||showHelp){ClearInput();return;}
        Rect area=FlightArea(out float scale);
        Rect left=LeftControl(area),right=FireTarget(area),bomb=BombButton(area);
        bool steering=false;
        for(int i=0;i<PointerCount();i++)
        {
            Pointer(i,out int finger,out Vector2 screen,out bool began);
            // Screen pixels (origin bottom left) to the layout's logical units (origin top left).
            Vector2 p=(new Vector2(screen.x,Screen.height-screen.y)-new Vector2(area.x,area.y))/scale;
            if(began&&left.Contains(p)){steerFinger=finger;steerAnchor=game.Settings.fixedJoystick?left.center:p;}
            if(finger==steerFinger)
            {
                // Right steers, up speeds up; a drag of 60 units is full deflection.
                Vector2 drag=(p-steerAnchor)/60f;
                Flight=new Vector2(Mathf.Clamp(drag.x,-1,1),Mathf.Clamp(-drag.y,-1,1));steering=true;
            }
            else if(right.Contains(p))Fire=true;
            if(began&&bomb.Contains(p))Bomb=true;
        }
        if(!steering){steerFinger=NoFinger;Flight=Vector2.zero;}
    }
    static int PointerCount(){return Input.touchCount>0?Input.touchCount:Input.GetMouseButton(0)?1:0;}
    static void Pointer(int index,out int finger,out Vector2 position,out bool began)
    {
        if(Input.touchCount>0){Touch t=Input.GetTouch(index);finger=t.fingerId;position=t.position;began=t.phase==TouchPhase.Began;return;}
        finger=MouseFinger;position=Input.mousePosition;began=Input.GetMouseButtonDown(0);
    }
    public void ClearInput(){Flight=Vector2.zero;Fire=false;Bomb=false;steerFinger=NoFinger;}
    /// <summary>Closes the help if it is open; Escape (a phone's back key) then does nothing else.</summary>
    public bool DismissModal()
    {
        if(!showHelp)return false;
        showHelp=false;game.UiAfterHelp();return true;
    }

    void Ensure(){if(style==null)style=new GUIStyle{font=Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"),richText=true};}
    void Rect(Rect r,Color c){GUI.color=c;GUI.DrawTexture(r,Texture2D.whiteTexture);GUI.color=Color.white;}
    void Text(string t,float x,float y,int size,Color c,float width=380,TextAnchor align=TextAnchor.UpperLeft)
    {style.fontSize=size;style.normal.textColor=c;style.alignment=align;style.wordWrap=true;GUI.Label(new Rect(x,y,width,size*3.6f),t,style);}
    bool Button(string label,float x,float y,float w=260,float h=44)
    {
        Rect(new Rect(x,y,w,h),gold);Text(label,x,y+h*.5f-8,15,ink,w,TextAnchor.UpperCenter);
        // One click a frame, as in RiverHud, so overlapping buttons cannot both fire.
        if(!GUI.Button(new Rect(x,y,w,h),GUIContent.none,GUIStyle.none)||clickedFrame==Time.frameCount)return false;
        clickedFrame=Time.frameCount;return true;
    }

    void OnGUI()
    {
        if(!game||game.missions==null)return;Ensure();
        if(showHelp){Help();return;}
        if(game.State==FlightState.Menu){Menu();return;}
        FlightScreen();
    }
    void Menu()
    {
        Rect area=RiverScreenLayout.Menu(Screen.safeArea,Screen.height,out float scale);
        GUI.matrix=Matrix4x4.TRS(new Vector3(area.x,area.y,0),Quaternion.identity,new Vector3(scale,scale,1));
        Rect(new Rect(0,0,area.width,area.height),ink);
        Text("RIVUNOX",20,18,40,cream);
        Text(L(game.Mission.title,game.Mission.englishTitle),20,86,20,gold);
        Text(L(game.Mission.briefing,game.Mission.englishBriefing),20,118,13,muted);
        if(Button(L("UÇUŞA BAŞLA  →","BEGIN SORTIE  →"),20,200))game.Begin();
        // Offered as RiverHud offers it: a saved flight, or a campaign past level 1.
        if(game.HasSavedFlight||game.Settings.resumeLevel>1)if(Button(L("KALDIĞIN BÖLÜME DÖN  ","CONTINUE LEVEL  ")+game.SavedFlightLevel,20,254))game.ContinueCampaign();
        if(Button(L("KONTROLLER","CONTROLS"),20,308))showHelp=true;
    }
    void FlightScreen()
    {
        Rect area=FlightArea(out float scale);
        GUI.matrix=Matrix4x4.TRS(new Vector3(area.x,area.y,0),Quaternion.identity,new Vector3(scale,scale,1));
        Rect left=LeftControl(area),right=FireTarget(area),bomb=BombButton(area);
        Rect(new Rect(8,8,area.width-16,30),ink);
        Text(L("SKOR ","SCORE ")+game.Score.ToString("000000")+L("   CAN ","   AIRFRAMES ")+Mathf.Max(0,game.Lives)+L("   YAKIT ","   FUEL ")+Mathf.CeilToInt(game.Fuel)+"%"+L("   BOMBA ","   BOMBS ")+game.Bombs,16,14,13,cream,area.width-32);
        Text(game.FlightHint,20,48,14,cream,area.width-40,TextAnchor.UpperCenter);
        Text(game.ShoreNotice,20,72,14,gold,area.width-40,TextAnchor.UpperCenter);
        Text(game.WeatherNotice,20,96,14,gold,area.width-40,TextAnchor.UpperCenter);
        if(!string.IsNullOrEmpty(game.Notice))Text(game.Notice,20,area.height*.4f,18,gold,area.width-40,TextAnchor.UpperCenter);
        Rect(left,new Color(ink.r,ink.g,ink.b,.5f));Text(L("YÖN / HIZ","STEER / SPEED"),left.x,left.y+left.height*.5f-7,12,cream,left.width,TextAnchor.UpperCenter);
        Rect(right,new Color(ink.r,ink.g,ink.b,.5f));Text(L("ATEŞ","FIRE"),right.x,right.y+right.height*.5f-7,12,Fire?gold:cream,right.width,TextAnchor.UpperCenter);
        Rect(bomb,new Color(ink.r,ink.g,ink.b,.5f));Text(L("BOMBA","BOMB"),bomb.x,bomb.y+bomb.height*.5f-7,12,cream,bomb.width,TextAnchor.UpperCenter);
        shoreCue.Draw(game,new Rect(0,0,area.width,area.height),1f,left,right,bomb);
        if(game.State!=FlightState.Flying)Result(area);
    }
    // The choices that RiverHud's result screen offers, but settings.
    void Result(Rect area)
    {
        bool paused=game.State==FlightState.Paused;bool win=game.State==FlightState.Complete;
        float x=area.width*.5f-150,y=area.height*.5f-110;
        Rect(new Rect(x,y,300,220),ink);
        Text(paused?L("UÇUŞ DURAKLATILDI","FLIGHT PAUSED"):win?L("GEÇİT GÜVENDE","PASS SECURED"):L("UÇUŞ SONA ERDİ","SORTIE ENDED"),x,y+14,20,cream,300,TextAnchor.UpperCenter);
        Text(L("SKOR  ","SCORE  ")+game.Score.ToString("000000"),x,y+48,15,gold,300,TextAnchor.UpperCenter);
        if(Button(paused?L("DEVAM ET","RESUME"):win&&game.CampaignLevel<100?L("SONRAKİ GÖREV  →","NEXT MISSION →"):L("TEKRAR UÇ","FLY AGAIN"),x+20,y+90))
        {if(paused)game.TogglePause();else if(win)game.NextMission();else game.ResetRun(true);}
        if(Button(L("GÖREV SEÇİMİ","MISSION SELECT"),x+20,y+146))game.ResetRun(false);
    }
    void Help()
    {
        Rect area=RiverScreenLayout.Menu(Screen.safeArea,Screen.height,out float scale);
        GUI.matrix=Matrix4x4.TRS(new Vector3(area.x,area.y,0),Quaternion.identity,new Vector3(scale,scale,1));
        Rect(new Rect(0,0,area.width,area.height),ink);
        Text(L("KONTROLLER","CONTROLS"),20,18,26,cream);
        Text(L("SOL KONTROLÜ SAĞA / SOLA SÜRÜKLE","DRAG THE LEFT CONTROL TO STEER"),20,70,14,cream);
        Text(L("YUKARI: HIZLAN / ÖNE · AŞAĞI: YAVAŞLA / GERİ","UP: FASTER / FORWARD · DOWN: SLOWER / BACK"),20,100,14,cream);
        Text(L("ATEŞ İÇİN SAĞ HEDEFE BASILI TUT","HOLD THE RIGHT TARGET TO FIRE"),20,130,14,cream);
        Text(L("BOMBA DÜĞMESİ BİR BOMBA BIRAKIR","THE BOMB BUTTON DROPS ONE BOMB"),20,160,14,cream);
        if(Button(L("KAPAT","CLOSE"),20,308))DismissModal();
    }
}
}
