/*
 * Holds the distance display modes and the numeric IDs used to build and read Zusi protocol
 * messages, grouped by the message or node they belong to. It also holds ADD, the suffix
 * ZUSIDataCollector appends to duplicate train keys. Many IDs share a value across groups (1 and 2
 * each appear several times), so an ID only has a meaning within its own node. ADD must never end
 * an ordinary train key, or PostProcess would treat that train as a duplicate and look up a
 * shortened key.
 */
namespace ZUSIBU.Common
{
    /// <summary>
    /// Specifies which data is visible in FTD
    /// </summary>
    public enum EntfernungBehavior
    {
        Constant,
        CountDown,
        CountDownAll,
        CountDownTime,
    }

    /// <summary>
    /// Constants to send and receive Zusi protocol information
    /// </summary>
    public static class ZUSIBUConstants
    {
        /// <summary>
        /// SIFA_OFF and SIFA_ON reuse 1 and 2, as do HELLO and ACK_HELLO. A switch mixing constants
        /// from different groups can fail to compile because of duplicate case labels.
        /// </summary>
        public const short SIFA_OFF = 1;
        public const short SIFA_ON = 2;
        public const short HELLO = 1;
        public const short ACK_HELLO = 2;
        public const short NEEDED_DATA = 3;
        public const short ACK_NEEDED_DATA = 4;
        public const short DATA_FTD = 10;
        public const short BEFEHL_INPUT = 266;
        public const short CONTROL = 267;
        public const short DATA_PROG = 12;
        public const short ERGEBNIS = 1;
        public const short ZUSI = 1;
        public const short FAHRPULT = 2;
        public const short SIFA_EINSTELLEN = 4;

        public const short PZB_EINSTELLEN = 2;
        public const short ASKFORJPEG = 14;

        public const short SIFA_EINSTELLUNGEN = 2;
        public const short SIFA_BETRIEBSDATEN = 3;

        // DATA_FTD contents

        public const short KNOTE_SIFA = 100;

        /// <summary>
        /// Several readings have a separate Steuerwagen ID next to the plain one, and the two carry
        /// different values.
        /// </summary>
        public const short MOTORDREHZHAL = 15;
        public const short MOTORDREHZHAL_STEUERWAGEN = 130;

        public const short ZUGBEEINFLUSSUNG = 101;

        /// <summary>
        /// ZUGKRAFTGESAMT and ZUGKRAFT_GESAMT are both 9, two names for one ID, so they can't both
        /// be case labels in one switch.
        /// </summary>
        public const short ZUGKRAFTGESAMT = 9;
        public const short ZUGKRAFTSTEUERWAGENGESAMT = 124;

        public const short ZUGKRAFTPROACHSE = 10;

        public const short ZUGKRAFTSOLLGESAMT = 11;
        public const short ZUGKRAFTSOLLGESAMT_STEUERWAGEN = 126;

        public const short HLL_SOLLDRUCK = 173;
        public const short SCHIENENSTOSS = 44;

        public const short MAGNET_BREMSE = 29;

        public const short STATUS_TUERE = 102;

        public const short TUERE_STATUS_LINKS = 2;
        public const short TUERE_STATUS_RECHTS = 3;
        public const short TUERE_FREIGABE_STATUS = 5;

        public const short BESCHLEUNIGUNG_X = 79;

        public const short X_COORD = 47;
        public const short Y_COORD = 48;
        public const short Z_COORD = 49;
        public const short UTM_X = 50;
        public const short UTM_Y = 51;

        public const short STATUS_FAHRZEUG = 141;
        public const short STATUS_ZUGVERBAND = 142;
        public const short STATUS_ZUGFAHRDATEN = 171;

        public const short KNOTE_FAHRZEUG = 1;
        public const short ETCS_BETRIEBSDATEN = 5;
        public const short GNT_STATUS = 6;
        public const short GNT_BETRIEBSDATEN = 7;

        public const short OBERSTROM = 13;
        public const short FAHRLEITUNGSSPANNUNG = 14;
        public const short DRUCKHAUPTLUFTLEITUNG = 2;
        public const short BREMSZYL1 = 3;
        public const short STRECKENHÖCHSTGESCHWINDIGKEIT = 77;

        public const short STATUS_SIGNALE = 180;

        public const short NAECHTES_HAUPTSIGNAL = 1;

        public const short UTM_ZONE = 52;
        public const short KILOMETRIERUNG = 97;

        public const short GESCHWINDIGKEIT = 1;
        public const short UHRZEITSTUNDE = 16;
        public const short UHRZEITMINUTE = 17;
        public const short FAHRSTUFE = 21;
        public const short FAHRSTUFE_STEUERWAGEN = 133;
        public const short ZURUCKGELEGTERGESAMMTWEG = 25;
        public const short AFB_AN = 54;
        public const short AFB_SOLLGESCHWINDIGKEIT = 23;
        public const short ZUGKRAFT_GESAMT = 9;

        public const short MOTORLAST = 42;
        public const short MOTORDREHMOMENT = 41;

        public const short KNOTE_ANTRIEBSSYSTEM = 37;
        public const short KNOTE_DYNAMISCHEBREMSSYSTEME = 38;

        // ReSharper disable once InconsistentNaming
        public const string ADD = "_0";
    }
}
