/*
 * Fixed list of Baureihe numbers that form one train group.
 */
namespace ZUSIBU.Classes;
internal static class ZugGruppen
{
    public static readonly int[] GNTMaterieel = [411, 415, 610, 611, 612];
}
