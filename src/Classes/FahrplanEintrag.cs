namespace ZUSIBU.Classes;

/// <summary>
/// One stop of a train's own timetable (.trn); stored by XmlSerializer inside ZugDaten.
/// </summary>
public class FahrplanEintrag
{
    public enum FPLEintragValue
    {
        Normal = 0,
        DontShow = 1
    }

    public string Name;
    public DateTime Ankunft;
    public DateTime Abfahrt;
    public int FPLEintragInt;

    public FPLEintragValue FPLEintrag => (FPLEintragValue)FPLEintragInt;
}

public class FahrplanEintraege : List<FahrplanEintrag>
{
    /// <summary>
    /// Names of the first and the last entry, null when there is none.
    /// </summary>
    public (string? Start, string? Stop) GetStartStop() => (this.FirstOrDefault()?.Name, this.LastOrDefault()?.Name);
}

/// <summary>
/// Timetable id to the timetable's path relative to the Zusi data folder.
/// </summary>
public class FPNDict : SerializableDictionary<int, string>
{
}
