/*
 * Checks whether an equal short array is stored and returns its last element, or short.MinValue if
 * there is none.
 */
namespace ZUSIBU.Classes;
public class RangeList : List<short[]>
{
    public short RangeID(short[] toCompare)
    {
        var aRange = this.FirstOrDefault(ar => ar.SequenceEqual(toCompare));
        return aRange is null ? short.MinValue : aRange.Last();
    }
}
