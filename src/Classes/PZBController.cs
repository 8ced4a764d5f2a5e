/*
 * Derives PZB speed limits from the current Level and State. PZBMaxSpeed reads the per-level
 * maximum table, and PZBActiveMax reads the 500 Hz or 1000 Hz table that State selects.
 */
namespace ZUSIBU.Classes;
internal class PZBController
{
    /// <summary>
    /// Neutral has no entry here, so PZBActiveMax may only be read while State is _500HZ or
    /// _1000Hz.
    /// </summary>
    private readonly Dictionary<PZBState, Dictionary<PZBLevel, int>> PZBActiveMaxLevels
        = new Dictionary<PZBState, Dictionary<PZBLevel, int>>
        {
            { PZBState._500HZ, PZBActiveMax500 },
            { PZBState._1000Hz, PZBActiveMax1000 }
        };
    public PZBLevel Level = PZBLevel.Oben;
    public PZBState State;

    /// <summary>
    /// E.g. State _1000Hz with Level Oben gives 85. Level None or Indeterminate has no entry in
    /// either table, so the lookup throws KeyNotFoundException.
    /// </summary>
    public int PZBActiveMax => PZBActiveMaxLevels[State][Level];
    /// <summary>
    /// Level None is absent from PZBMax.
    /// </summary>
    public int PZBMaxSpeed => PZBMax[Level];

    public enum PZBState
    {
        Neutral = 0,
        _500HZ = 1,
        _1000Hz = 2
    }
    public enum PZBLevel
    {
        None = 0,
        Indeterminate = 1,
        Unten = 2,
        Mittel = 3,
        Oben = 4,
        SBahn = 5
    }

    private static readonly Dictionary<PZBLevel, int> PZBMax = new Dictionary<PZBLevel, int>
    {
        {PZBLevel.Indeterminate, 160},
        {PZBLevel.Unten, 100},
        {PZBLevel.Mittel, 120},
        {PZBLevel.Oben, 160},
        {PZBLevel.SBahn, 160}
    };

    private static readonly Dictionary<PZBLevel, int> PZBActiveMax1000 = new Dictionary<PZBLevel, int>
    {
        {PZBLevel.Unten, 55},
        {PZBLevel.Mittel, 70},
        {PZBLevel.Oben, 85},
        {PZBLevel.SBahn, 65}
    };
    public static readonly Dictionary<PZBLevel, int> PZBActiveMax500 = new Dictionary<PZBLevel, int>
    {
        {PZBLevel.Unten, 25},
        {PZBLevel.Mittel, 35},
        {PZBLevel.Oben, 45},
        {PZBLevel.SBahn, 42}
    };

    private static readonly Dictionary<PZBLevel, int> PZBActiveTimeout = new Dictionary<PZBLevel, int>
    {
        {PZBLevel.Unten, 38},
        {PZBLevel.Mittel, 29},
        {PZBLevel.Oben, 23},
        {PZBLevel.SBahn, 0}
    };

}
