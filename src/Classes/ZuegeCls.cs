using ZUSIBU.Common;

namespace ZUSIBU.Classes;

/// <summary> Basic container. Determines which trains are applicable based on the ignored routes and Baureihen </summary>
public class ZuegeCls() : SerializableDictionary<string, ZugDaten>()  // base container
{
    // Non-Serializable convenience methods
    public IEnumerable<ZugDaten> ApplicableZuege(ZUSIBUSettings sett) =>
        Values.Where(zd => !sett.IgnoreRoutes.Contains(zd.FPNPathID) &&
                           !sett.IgnoreBaureihen.Contains(ZUSIBUConvert.BaureiheAsInt(zd.DisplayBaureihe)));
}
