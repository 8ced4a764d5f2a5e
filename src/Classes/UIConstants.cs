/*
 * Shared constants: arrow and power/brake symbols for display, Win32 message and style values for
 * native calls, integer IDs 1 to 8 of the ZusiBu group, and placeholder texts.
 */
namespace ZUSIBU.Classes;
internal class UIConstants
{
    public const string UP = "▲";
    public const string DOWN = "▼";
    public const char POWER = '>';
    public const char BRAKE = '<';

    public const uint WM_USER = 0x0400;

    public const uint PBM_SETSTATE = 16;
    /// <summary>
    /// LVM_FIRST (0x1000) plus 40, i.e. 0x1028.
    /// </summary>
    public const uint LVM_GETCOUNTPERPAGE = 0x1000 + 40;

    public const long WS_HSCROLL = 0x100000L;
    public const int GWL_STYLE = -16;

    #region ZusiBu Stuff
    public const int KM = 1;
    public const int ICON = 2;
    public const int NAME = 3;
    public const int NAMERECHTS = 4;
    public const int ENTF = 5;
    public const int SAEGELINIE = 6;
    public const int ANK = 7;
    public const int ABF = 8;
    public const string BASEMSG = "...";
    public const string SIFA = "SIFA";
    public const string KEINDATA = "--";


    #endregion
}
