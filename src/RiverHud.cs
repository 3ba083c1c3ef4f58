/*
 * Draws the whole desktop interface in Unity's immediate-mode GUI on a fixed 1440×900 canvas that
 * is scaled and centred on the real screen. Each OnGUI pass shows exactly one of four screens:
 * records, settings, the main menu, or the in-flight HUD with a result overlay on top. Settings
 * can be changed two ways that write the same game.Settings fields: mouse buttons and sliders in
 * SettingsPanel, and keyboard navigation in Update driven by selectedSetting. All drawing goes
 * through Rect, Text and Button, which rely on the style and shade created by Ensure and on the
 * canvas-space pointer computed in OnGUI.
 */
using UnityEngine;

namespace RiverStrike {
// Immediate-mode operational interface.
public class RiverHud : MonoBehaviour
{
    public RiverGame game;
    /// <summary>
    /// A 256×1 gradient stretched across the menu's left side, created lazily by Ensure and
    /// released in OnDestroy.
    /// </summary>
    Texture2D shade;
    GUIStyle style;
    /// <summary>
    /// Mouse position in canvas units, recomputed at the start of every OnGUI so Button can choose
    /// its hover colour.
    /// </summary>
    Vector2 pointer;
    bool showRecords;
    int recordPage;
    /// <summary>
    /// Keyboard-selected settings row, 0–6. Rows 0–2 are the volume sliders, 3–5 are toggles, and 6
    /// is save-and-return.
    /// </summary>
    int selectedSetting;
    /// <summary>
    /// Y position of the highlight bar for each selectedSetting value, matching the rows drawn in
    /// SettingsPanel.
    /// </summary>
    static readonly float[] settingRows = { 282,342,402,475,540,605,700 };
    readonly Color cream = new(0.94f,0.94f,0.87f);
    readonly Color gold = new(1f,0.73f,0.32f);
    readonly Color ink = new(0.025f,0.075f,0.07f,0.94f);
    readonly Color muted = new(0.61f,0.74f,0.68f);
    string L(string tr,string en){return game.L(tr,en);}
    void Ensure()
    {
        // The early return makes the texture and style get built only once, on the first frame
        // that passes the OnGUI guard.
        if(style!=null)return;shade=new Texture2D(256,1);
        // Alpha fades from .98 at pixel 0 to 0 at pixel 255, so the menu backdrop is dark on the
        // left and clear on the right.
        for(int i=0;i<256;i++)shade.SetPixel(i,0,new Color(.015f,.045f,.04f,Mathf.Lerp(.98f,.0f,i/255f)));shade.Apply();
        style=new GUIStyle{font=Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"),richText=true};
    }
    /// <summary>
    /// GUI.color is reset afterwards so the tint does not leak into later text or textures.
    /// </summary>
    void Rect(float x,float y,float w,float h,Color c){GUI.color=c;GUI.DrawTexture(new Rect(x,y,w,h),Texture2D.whiteTexture);GUI.color=Color.white;}
    void Text(string t,float x,float y,int size,Color c,float width=700,TextAnchor align=TextAnchor.UpperLeft)
    {style.fontSize=size;style.normal.textColor=c;style.alignment=align;style.wordWrap=true;GUI.Label(new Rect(x,y,width,size*3.6f),t,style);}
    bool Button(string label,float x,float y,float w=290)
    {bool hot=new Rect(x,y,w,48).Contains(pointer);Rect(x,y,w,48,hot?cream:gold);Text(label,x+16,y+13,16,ink,w-32);return Click(new Rect(x,y,w,48));}
    int clickedFrame=-1;
    bool Click(Rect area)
    {if(!GUI.Button(area,GUIContent.none,GUIStyle.none)||clickedFrame==Time.frameCount)return false;clickedFrame=Time.frameCount;return true;}
    readonly RiverFlightCue shoreCue=new();
    float Slider(int id,float value,float x,float y)
    {
        // The real slider is drawn fully transparent in a 30-unit strip around the track so it
        // still takes input. GUI.color is then restored for the custom visuals.
        Color restore=GUI.color;GUI.color=Color.clear;value=GUI.HorizontalSlider(new Rect(x,y-10,325,30),value,0,1);GUI.color=restore;
        // Track, fill and handle are drawn by hand from the 0–1 value. For example, 0.5 gives a
        // 162.5-wide fill and a handle starting at x+158.5.
        Rect(x,y,325,4,muted);Rect(x,y,325*value,4,gold);Rect(x+325*value-4,y-5,8,14,cream);return value;
    }
    void Update()
    {
        // Keyboard handling only applies while the settings panel is open.
        if(!game||!game.ShowSettings)return;
        if(Input.GetKeyDown(KeyCode.Tab)||Input.GetKeyDown(KeyCode.DownArrow))selectedSetting=(selectedSetting+1)%7;
        // Adding 6 modulo 7 steps back one row with wrap-around, so Up from row 0 goes to row 6,
        // and Down from row 6 goes to row 0.
        if(Input.GetKeyDown(KeyCode.UpArrow))selectedSetting=(selectedSetting+6)%7;
        int step=Input.GetKeyDown(KeyCode.RightArrow)?1:Input.GetKeyDown(KeyCode.LeftArrow)?-1:0;
        // Activation uses key-up rather than key-down.
        bool enter=Input.GetKeyUp(KeyCode.Return)||Input.GetKeyUp(KeyCode.Space);
        // Slider rows move in steps of 0.05 and are clamped, so 0.98 plus one step stops at 1.
        if(selectedSetting<3&&step!=0)
        {
            if(selectedSetting==0)game.Settings.music=Mathf.Clamp01(game.Settings.music+step*.05f);
            if(selectedSetting==1)game.Settings.sfx=Mathf.Clamp01(game.Settings.sfx+step*.05f);
            if(selectedSetting==2)game.Settings.motor=Mathf.Clamp01(game.Settings.motor+step*.05f);
        }
        else if(selectedSetting>=3&&(enter||step!=0))
        {
            if(selectedSetting==3)game.Settings.english=!game.Settings.english;
            if(selectedSetting==4)game.CameraShake=!game.CameraShake;
            // Quality is treated as 0 or 1, and 1−q swaps between them before the change is
            // applied.
            if(selectedSetting==5){game.Settings.quality=1-game.Settings.quality;game.ApplyQuality();}
            if(selectedSetting==6&&enter){game.SaveProgress();game.ShowSettings=false;}
        }
    }

    void OnGUI()
    {
        // Nothing is drawn when the mobile flag is active or the game or its missions are missing.
        // Ensure runs only after this guard.
        if(RiverMobile.Active||!game||game.missions==null)return;Ensure();
        // The canvas scale is the smaller of the two axis ratios, with leftover space split
        // evenly. For example, 1920×1080 gives scale 1.2, a 1728×1080 canvas, ox 96 and oy 0.
        float scale=Mathf.Min(Screen.width/1440f,Screen.height/900f),ox=(Screen.width-1440*scale)/2,oy=(Screen.height-900*scale)/2;
        // Mouse Y is flipped because Input measures from the bottom while GUI measures from the
        // top. The offset is then removed and the result divided by scale to get canvas
        // coordinates.
        pointer=(new Vector2(Input.mousePosition.x,Screen.height-Input.mousePosition.y)-new Vector2(ox,oy))/scale;
        // From here on, every coordinate passed to GUI calls is in canvas units.
        GUI.matrix=Matrix4x4.TRS(new Vector3(ox,oy,0),Quaternion.identity,new Vector3(scale,scale,1));
        // The records and settings screens replace everything else and return before the shared
        // music button is drawn.
        if(showRecords){Records();return;}
        if(game.ShowSettings){SettingsPanel();return;}
        if(game.State==FlightState.Menu)Menu();else Flight();
        // The music toggle appears on both the menu and the flight screens.
        if(Button(L("N · MÜZİK: ","N · MUSIC: ")+(game.Settings.musicEnabled?L("AÇIK","ON"):L("KAPALI","OFF")),820,838,235))game.ToggleMusic();
    }
    void Menu()
    {
        GUI.DrawTexture(new Rect(0,0,1060,900),shade);Rect(64,64,32,3,gold);
        Text(L("NEHİR HAREKÂTI / 01–100","RIVER OPERATIONS / 01–100"),110,55,14,cream);
        Text("RIVUNOX",58,197,68,cream);Text(L("ON BÖLGE. YÜZ SEVİYE.","TEN REGIONS. 100 LEVELS."),65,383,18,gold);
        Text(L(game.Mission.title,game.Mission.englishTitle),65,452,30,cream);Text(L(game.Mission.briefing,game.Mission.englishBriefing),65,503,18,muted,470);
        if(Button(L("UÇUŞA BAŞLA  →","BEGIN SORTIE  →"),65,610,290))game.Begin();
        Text(L("BÖLÜM ","LEVEL ")+game.CampaignLevel+L(" · KİŞİSEL REKOR "," · PERSONAL BEST ")+game.LevelScore(game.CampaignLevel).ToString()+" · "+game.LevelMedal(game.CampaignLevel)+"/3",65,674,12,muted);
        if(Button(L("AYARLAR / F1","SETTINGS / F1"),65,710,290))game.ShowSettings=true;
        if(Button(L("REKORLAR","RECORDS"),380,710,230)){showRecords=true;recordPage=game.RegionIndex;}
        // Continue is offered when there is a saved flight or a resume level beyond 1.
        if(game.HasSavedFlight||game.Settings.resumeLevel>1)if(Button(L("KALDIĞIN BÖLÜME DÖN  ","CONTINUE LEVEL  ")+game.SavedFlightLevel,65,545,380))game.ContinueCampaign();

        for(int r=0;r<10;r++){
            // Regions sit in two columns and five rows. For example, r=3 gives levels 31–40 at
            // x=1095, y=340, unlocked once highestLevel reaches 31.
            int number=r*10+1;float x=825+(r%2)*270,y=230+(r/2)*110;bool unlocked=number<=game.Settings.highestLevel;
            Rect(x,y,252,99,ink);Rect(x,y,3,99,r==game.RegionIndex?gold:muted);var region=RiverRegion.All[r];Text((r+1).ToString("00")+" · "+L(region.tr,region.en),x+15,y+12,16,unlocked?cream:muted,227);
            // Only unlocked cards take clicks, and a click selects the first level of that region.
            Text(L("BÖLÜM ","LEVEL ")+number+"–"+(number+9),x+15,y+53,12,muted,227);if(unlocked&&Click(new Rect(x,y,252,99)))game.SelectLevel(number);
            Text(r==game.RegionIndex?L("SEÇİLİ","SELECTED"):(unlocked?L("SEÇ","SELECT"):L("KİLİTLİ","LOCKED")),x+15,y+75,10,gold,227);
        }
        Text(L("WASD / OKLAR  UÇUŞ    SPACE  ATEŞ    SHIFT  BOMBA","WASD / ARROWS  FLY    SPACE  FIRE    SHIFT  BOMB"),65,812,13,cream,780);
        Text(game.VersionLabel,65,854,11,muted);
    }
    void Flight()
    {
        Rect(28,26,1384,75,ink);Rect(28,26,4,75,gold);
        Text("RIVUNOX",49,39,23,cream);Text(game.Sector,50,74,10,gold,230);
        Text(L("SKOR","SCORE"),307,39,11,muted);Text(game.Score.ToString("000000"),305,58,25,cream);
        // Clamping to zero keeps a negative life count from being passed to the string
        // constructor.
        Text(L("CAN","AIRFRAMES"),484,39,11,muted);Text(new string('◆',Mathf.Max(0,game.Lives)),484,60,22,cream);
        // Fuel is read as a 0–100 percentage. Below 25 the label turns gold, and the low-fuel
        // warning further down appears when not refuelling.
        Text(L("YAKIT ","FUEL ")+Mathf.CeilToInt(game.Fuel)+"%",666,39,11,game.Fuel<25?gold:cream);
        Rect(666,66,220,7,muted);Rect(666,66,220*game.Fuel/100,7,game.Refueling?Color.green:gold);
        Text(L("BOMBA","BOMBS"),926,39,11,muted);Text(game.Bombs.ToString("00"),926,58,25,cream);
        Text(L("HIZ","SPEED"),1070,39,11,muted);Text(Mathf.RoundToInt(game.Speed).ToString(),1070,58,25,cream);
        Text(game.Muted?L("M SESSİZ","M MUTED"):L("M SES","M AUDIO"),1240,42,12,cream,145,TextAnchor.UpperRight);
        Text("ESC / F1",1240,68,11,muted,145,TextAnchor.UpperRight);

        Rect(40,796,350,62,ink);Text(game.Sector,55,808,14,gold,325);
        Text(game.BridgeHealth>0 ? L("KÖPRÜYÜ YOK ET","DESTROY THE BRIDGE") : L("GEÇİT AÇIK — DEVAM ET","PASS OPEN — KEEP FLYING"),55,833,11,cream);
        // Progress is a 0–1 fraction that sets both the bar width and the rounded percentage.
        Rect(1070,819,320,3,muted);Rect(1070,819,320*game.Progress,3,gold);Text(Mathf.RoundToInt(game.Progress*100)+"%",1110,839,12,cream,280,TextAnchor.UpperRight);
        if(game.Refueling)Text(L("+ YAKIT İKMALİ — YAVAŞKEN DAHA HIZLI","+ REFUELING — SLOW DOWN TO FILL FASTER"),430,735,18,new Color(.55f,1f,.68f),580,TextAnchor.MiddleCenter);
        else if(game.Fuel<25)Text(L("DÜŞÜK YAKIT — YEŞİL PLATFORMU BUL","LOW FUEL — FIND THE GREEN PLATFORM"),400,735,18,gold,640,TextAnchor.MiddleCenter);
        if(!string.IsNullOrEmpty(game.WeatherNotice))Text(game.WeatherNotice,430,245,16,gold,580,TextAnchor.MiddleCenter);
        if(game.Protected)Text(L("KORUMA AKTİF","SHIELD ACTIVE"),530,695,13,cream,380,TextAnchor.MiddleCenter);
        if(!string.IsNullOrEmpty(game.Notice))Text(game.Notice,360,645,22,gold,720,TextAnchor.MiddleCenter);
        if(game.ArtilleryActive)Text(game.ArtilleryImpact?L("KIRMIZI ALANDAN UZAK DUR","KEEP CLEAR OF THE RED BLAST"):L("TANK ATIŞI — SARI HALKADAN KAÇIN","TANK FIRING — AVOID THE YELLOW RING"),420,205,16,gold,620,TextAnchor.MiddleCenter);
        // The bridge prompt starts 160 units before the bridge position. The health bar is
        // 300×health/bridgeHits wide, for example 200 with 2 of 3 hits left.
        if(game.Distance>game.Mission.Bridge-160&&game.BridgeHealth>0){Text(L("KÖPRÜ — ATEŞ ET / BOMBA KULLAN","BRIDGE — FIRE / USE BOMB"),440,128,16,cream,560,TextAnchor.MiddleCenter);Rect(570,170,300,5,ink);Rect(570,170,(float)(300*game.BridgeHealth)/game.Mission.bridgeHits,5,gold);}
        // The control hint appears only on the first mission and only during its first 175 units.
        if(game.MissionIndex==0&&game.Distance<175)Text(L("A / D: YÖN  •  SPACE: ATEŞ  •  TEKNELERE ÇARPMA","A / D: STEER  •  SPACE: FIRE  •  AVOID BOATS"),330,200,17,cream,780,TextAnchor.MiddleCenter);
        // The red damage flash follows the shake/flash setting.
        if(game.DamageFlash>0&&game.CameraShake)Rect(0,0,1440,900,new Color(.8f,.13f,.03f,game.DamageFlash*.17f));
        if(game.TransitionFade>0)Rect(0,0,1440,900,new Color(.03f,.09f,.08f,game.TransitionFade));
        // Any state other than Flying, including Paused, gets the result overlay drawn over the
        // HUD.
        shoreCue.Draw(game,new Rect(40,230,1360,550),1.6f);if(game.State!=FlightState.Flying)Result();
    }
    void Result()
    {
        Rect(0,0,1440,900,new Color(.01f,.04f,.035f,.68f));Rect(425,230,590,450,ink);Rect(425,230,590,3,gold);
        // Paused and Complete are tested explicitly, and every other state is shown as an ended
        // sortie.
        bool paused=game.State==FlightState.Paused;bool win=game.State==FlightState.Complete;
        Text(paused?L("UÇUŞ DURAKLATILDI","FLIGHT PAUSED"):win?L("GEÇİT GÜVENDE","PASS SECURED"):L("UÇUŞ SONA ERDİ","SORTIE ENDED"),450,274,30,cream,540,TextAnchor.MiddleCenter);
        Text(win?L("Köprü yok edildi. Nehir açıldı.","Bridge destroyed. The river is open."):paused?L("Devam etmek için Esc","Press Esc to resume"):game.Notice,460,340,18,muted,520,TextAnchor.MiddleCenter);
        Text(L("SKOR  ","SCORE  ")+game.Score.ToString("000000"),470,385,22,gold,500,TextAnchor.MiddleCenter);Text(L("TUR ","LAP ")+game.Lap+L(" · BÖLÜM "," · LEVEL ")+game.CampaignLevel+L(" · KÖPRÜ "," · BRIDGES ")+game.BridgesPassed,470,425,13,cream,500,TextAnchor.MiddleCenter);
        // The button's label and action both come from the paused/win test. The next-mission label
        // only appears below level 100.
        if(Button(paused?L("DEVAM ET","RESUME"):win&&game.CampaignLevel<100?L("SONRAKİ GÖREV  →","NEXT MISSION →"):L("TEKRAR UÇ","FLY AGAIN"),575,465,290))
        {if(paused)game.TogglePause();else if(win)game.NextMission();else game.ResetRun(true);}
        if(Button(L("GÖREV SEÇİMİ","MISSION SELECT"),575,530,290))game.ResetRun(false);
        if(Button(L("AYARLAR","SETTINGS"),575,595,290))game.ShowSettings=true;
    }
    void Records()
    {
        Rect(0,0,1440,900,ink);Text(L("YEREL REKORLAR","LOCAL RECORDS"),450,80,32,cream,700);Text(L(RiverRegion.All[recordPage].tr,RiverRegion.All[recordPage].en),450,140,23,gold,700);
        // Each page covers one region's ten levels, so page 2 lists levels 21–30, with levels
        // above highestLevel marked locked.
        for(int n=0;n<10;n++){int level=recordPage*10+n+1;Text(level.ToString("000")+"     "+game.LevelScore(level).ToString("000000")+"     "+game.LevelMedal(level)+"/3"+(level>game.Settings.highestLevel?" · "+L("KİLİTLİ","LOCKED"):""),450,200+n*43,18,cream,700);}
        // Adding 9 modulo 10 steps back a page with wrap-around, so page 0 goes back to page 9.
        if(Button("‹",450,665,80))recordPage=(recordPage+9)%10;Text((recordPage+1)+" / 10",675,678,18,cream,700);if(Button("›",900,665,80))recordPage=(recordPage+1)%10;
        if(Button(L("GERİ","BACK"),575,750,290))showRecords=false;
    }
    void SettingsPanel()
    {
        Rect(0,0,1440,900,new Color(.01f,.035f,.03f,.9f));Rect(400,165,640,650,ink);Text(L("AYARLAR","SETTINGS"),440,205,34,cream);
        Text(L("TAB / ↑ ↓ SEÇ  ·  ← → AYARLA  ·  ENTER UYGULA","TAB / ↑ ↓ SELECT  ·  ← → ADJUST  ·  ENTER APPLY"),440,252,11,muted,560);
        // The highlight is 25 tall for slider rows and 48 for button rows.
        Rect(419,settingRows[selectedSetting],4,selectedSetting<3?25:48,gold);

        // The mouse controls follow the same row order and perform the same actions as the
        // keyboard handling in Update.
        if(Button(L("MÜZİK: ","MUSIC: ")+(game.Settings.musicEnabled?L("AÇIK","ON"):L("KAPALI","OFF")),440,273,195))game.ToggleMusic();
        game.Settings.music=Slider(0,game.Settings.music,660,292);Text(L("EFEKTLER","EFFECTS"),440,345,16,cream);
        game.Settings.sfx=Slider(1,game.Settings.sfx,660,352);Text(L("MOTOR","ENGINE"),440,405,16,cream);
        game.Settings.motor=Slider(2,game.Settings.motor,660,412);
        if(Button(L("DİL: TÜRKÇE","LANGUAGE: ENGLISH"),440,475,545))game.Settings.english=!game.Settings.english;
        if(Button(L("SARSINTI / FLAŞ: ","SHAKE / FLASH: ")+(game.CameraShake?L("AÇIK","ON"):L("KAPALI","OFF")),440,540,545))game.CameraShake=!game.CameraShake;
        if(Button(L("GÖRÜNTÜ: ","QUALITY: ")+(game.Settings.quality==0?L("DENGELİ","BALANCED"):L("YÜKSEK","HIGH")),440,605,545)){game.Settings.quality=1-game.Settings.quality;game.ApplyQuality();}
        if(Button(L("KAYDET VE DÖN","SAVE AND RETURN"),440,700,545)){game.SaveProgress();game.ShowSettings=false;}
    }
    /// <summary>
    /// Destroys the only texture this component creates.
    /// </summary>
    void OnDestroy(){if(shade)Destroy(shade);}
}
}
