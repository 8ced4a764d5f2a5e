/*
 * Static helpers for unit conversion, rounding, clamped percentages and number formatting, plus
 * extraction of a numeric Baureihe and an arrival-time estimate.
 */
namespace ZUSIBU.Classes;
// -- this class is intended to abstract some of the complexities already in place.
public static class ZUSIBUConvert
{
    public static short MS2KMH(float ms) => Convert.ToInt16(ms * 3600.0f / 1000.0f);
    public static short KMH2MS(float kmh) => Convert.ToInt16(kmh * 1000.0f / 3600.0f);
    public static int RoundUp(double fVal) => (int)Math.Ceiling(fVal);
    public static string KMString(float KM) => $"{KM:N1}";
    public static string SeparatedNumber(double distance) => $"{distance:N0}";
    public static string LeadingZero(object val) => Convert.ToInt32(val).ToString("D2");
    /// <summary>
    /// E.g. 30 of 120 gives 25. Results beyond ±100 are clamped, so 300 of 120 gives 100.
    /// </summary>
    public static int PctOf(double val, double refVal) => Math.Max(-100, Math.Min(100, (int)Math.Round((val * 100d) / refVal)));
    public static int BaureiheAsInt(string? bauReihe)
    {   // strip V at front of string, pattern match digits
        if (!string.IsNullOrEmpty(bauReihe))
        {
            string? template = bauReihe.StartsWith("V") ? bauReihe.Substring(1) : bauReihe;
            // The first pattern prefers digits at a word start, e.g. "BR 218" gives 218. The
            // second catches digits inside a word, e.g. "ET420" gives 420.
            if (int.TryParse(System.Text.RegularExpressions.Regex.Match(template, @"\b\d+").Value, out int result) ||
                int.TryParse(System.Text.RegularExpressions.Regex.Match(template, @"\d+").Value, out result))
                return result;
        }
        return 0;
    }
    /// <summary>
    /// A zero or negative speed returns curTime unchanged; e.g. 1000 m at 20 m/s gives curTime plus
    /// 50 s.
    /// </summary>
    public static DateTime TimeAtDest(float fDistance, float speedM2S, DateTime curTime) => !(speedM2S > 0)
                                                                                               ? curTime
                                                                                               : curTime.AddSeconds(fDistance / speedM2S);
}
