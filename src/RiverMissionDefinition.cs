/*
 * Holds one mission's bilingual text, bridge durability and the route distances of its supply
 * points and patrol boats. Create builds one of three fixed profiles, where i indexes every table
 * and must be 0, 1 or 2. Positions are authored in legacy z units and converted with RiverRoute
 * using the 1-based mission number i+1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RiverStrike {
[CreateAssetMenu(menuName="Rivunox/Mission")]
public class RiverMissionDefinition : ScriptableObject
{
    public string title;
    public string englishTitle;
    public string briefing;
    public string englishBriefing;
    // 0 = straight introduction, 1 = two-channel route, 2 = final pressure gate.
    public int profile;
    public int bridgeHits;
    public float End;
    /// <summary>
    /// The bridge sits 90 units before the mission end.
    /// </summary>
    public float Bridge=>End-90;
    public float[] boats;
    public float[] supplies;

    public static RiverMissionDefinition Create(int i)
    {
        var m=CreateInstance<RiverMissionDefinition>();m.profile=i;
        m.title=new[]{"Zümrüt Geçidi","Çatallı Akıntı","Demir Boğaz"}[i];
        m.englishTitle=new[]{"Emerald Reach","Split Current","Iron Gorge"}[i];
        m.briefing=new[]{"Nehri takip et. Tekneleri vur veya etrafından geç. Yeşil platformda yakıt al.",
            "İki kanal arasında rotanı seç. Yakıtını koru ve köprüye hazırlan.",
            "Hareketli devriyeleri ve hava tehdidini geç. Son köprüyü yok et."}[i];
        m.englishBriefing=new[]{"Follow the river. Shoot or avoid boats. Refuel at the green platform.",
            "Choose your channel. Conserve fuel and prepare for the bridge.",
            "Evade moving patrols and the air threat. Destroy the final bridge."}[i];
        // RiverRoute takes the mission number, which is one higher than the profile index.
        m.End=RiverRoute.EndFor(i+1);
        m.bridgeHits=new[]{2,3,3}[i];
        // Supply positions are written in legacy z and converted one by one below.
        float[] legacySupplies=i==0?new[]{540f,940f}:i==1?new[]{480f,1040f,1320f}:new[]{470f,1000f,1500f};
        m.supplies=new float[legacySupplies.Length];
        for(int index=0;index<legacySupplies.Length;index++)m.supplies[index]=RiverRoute.FromLegacyZ(legacySupplies[index],i+1);
        var patrols=new List<float>();
        // Patrols are spaced every 82, 74 or 66 legacy units by profile, from 140 up to 175 before
        // the legacy end. In profile 0 the candidates run 140, 222, 304, 386, 468, 550 and onward,
        // and 550 is skipped because it lies within 24 of the supply at 540.
        for(float z=140;z<RiverRoute.LegacyEndFor(i+1)-175;z+=82-i*8)
        {
            float distance=RiverRoute.FromLegacyZ(z,i+1);
            bool nearSupply=false;foreach(var supply in legacySupplies)if(Mathf.Abs(z-supply)<24)nearSupply=true;
            if(!nearSupply)patrols.Add(distance);
        }
        m.boats=patrols.ToArray();
        return m;
    }
}
}
