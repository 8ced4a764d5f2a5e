/*
 * The main window shows the visible trains, the selected train's Buchfahrplan and a live display
 * of values received from Zusi. Load reads Settings, trains, timetables and routes, then fills the
 * train list. Choosing a train builds one list row per BetriebsStelle. AttributeRead, whose
 * signature matches ZusiTcpSocket's event, stores each value in zugZustand, pzbController, the
 * door bytes or neigung. It records the id in received and then redraws the labels through
 * ShowZustand. Travelled distance also runs UpdatePosition, which marks the passed row and counts
 * down distances ahead.
 */
using System.IO;
using ZUSIBU.Classes;
using ZUSIBU.Classes.ZUSITCPSocket;
using ZUSIBU.Common;

namespace ZUSIBU;

/// <summary>
/// Main window: the train list, its Buchfahrplan, the live drive display and the status line.
/// </summary>
public class ZUSIBUForm : ZUSIBaseDlg
{
    internal readonly ComboBox cbZuege = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 380 };
    internal readonly CheckBox chkSifa = new() { Text = "Sifa", AutoSize = true };
    internal readonly ComboBox cbPZB = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
    internal readonly Label lblZugInfo = new() { AutoSize = true };
    internal readonly Label lblUhr = NewLabel(90), lblSpeed = NewLabel(260), lblAbweichung = NewLabel(70), lblSifa = NewLabel(50), lblPZB = NewLabel(80),
                            lblKraft = NewLabel(20), lblFahrstufe = NewLabel(60), lblHll = NewLabel(100), lblNeigung = NewLabel(80), lblTueren = NewLabel(150);
    internal readonly VerticalProgressBar pbKraft = new() { Width = 12, Height = 36 };
    internal readonly LVBuchfahrplan lvBFP = new() { View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false, Dock = DockStyle.Fill };
    internal readonly ToolStripStatusLabel lblMsg = new(UIConstants.BASEMSG) { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
    internal readonly ToolStripStatusLabel lblState = new("Not connected");
    private readonly System.Windows.Forms.Timer msgTimer = new();
    private readonly ListViewToolTipHelper ttHelper;

    internal ZuegeCls Zuege;
    internal FPNDict FPNDict;
    internal Strecken Strecken;
    internal ZugDaten curZug;
    internal BuchFahrplan curBFP;
    /// <summary>
    /// Index of the marked Buchfahrplan row, with -1 for none. ShowBuchfahrplan resets it to -1 so
    /// no row of a replaced list is touched.
    /// </summary>
    private int curRow = -1;

    internal readonly ZugZustand zugZustand = new();
    internal readonly PZBController pzbController = new();
    // Ids of the values that have come since the last connect; the others show KEINDATA.
    private readonly HashSet<short> received = [];
    private float neigung;
    /// <summary>
    /// The raw door state from Zusi, where 0 shows as closed and any other value as open.
    /// </summary>
    private byte tuereLinks, tuereRechts;

    public ZUSIBUForm()
    {
        Text = "ZUSIBU";
        StartPosition = FormStartPosition.Manual;
        Size = new Size(760, 560);
        ttHelper = new ListViewToolTipHelper(lvBFP);

        var btnData = new Button { Text = "Data...", AutoSize = true };
        var btnSuche = new Button { Text = "Search...", AutoSize = true };
        var btnLoad = new Button { Text = "Load in Zusi", AutoSize = true };
        var pnlTop = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        pnlTop.Controls.AddRange([cbZuege, btnData, btnSuche, btnLoad, chkSifa, cbPZB, lblZugInfo]);
        var pnlDrive = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        pnlDrive.Controls.AddRange([lblUhr, lblSpeed, lblAbweichung, lblSifa, lblPZB, pbKraft, lblKraft, lblFahrstufe, lblHll, lblNeigung, lblTueren]);
        var status = new StatusStrip();
        status.Items.AddRange([lblMsg, lblState]);

        // The array has ABF + 1 entries because ABF is the last column index, and column 0 holds
        // the speed limit. widths needs at least as many entries as columns.
        string[] columns = new string[UIConstants.ABF + 1];
        columns[0] = "V";
        columns[UIConstants.KM] = "km";
        columns[UIConstants.ICON] = "";
        columns[UIConstants.NAME] = "Name";
        columns[UIConstants.NAMERECHTS] = "";
        columns[UIConstants.ENTF] = "Entf";
        columns[UIConstants.SAEGELINIE] = "";
        columns[UIConstants.ANK] = "an";
        columns[UIConstants.ABF] = "ab";
        int[] widths = [45, 60, 40, 170, 90, 70, 30, 70, 70];
        for (int i = 0; i < columns.Length; i++)
            lvBFP.Columns.Add(columns[i], widths[i]);

        // In WinForms, controls added later are docked first. lvBFP's Fill therefore gets only the
        // space the panels and status strip leave, and pnlTop sits above pnlDrive.
        Controls.AddRange([lvBFP, pnlDrive, pnlTop, status]);
        cbPZB.Items.AddRange([PZBController.PZBLevel.Unten, PZBController.PZBLevel.Mittel, PZBController.PZBLevel.Oben, PZBController.PZBLevel.SBahn]);
        // Set before the SelectedIndexChanged handler is attached below, so this does not call
        // SetPZBLevel.
        cbPZB.SelectedItem = pzbController.Level;

        msgTimer.Tick += (s, e) =>
        {
            msgTimer.Stop();
            lblMsg.Text = UIConstants.BASEMSG;
        };
        Load += (s, e) =>
        {
            ZUSIBUGlobals.Init(this, typeof(ZUSIBUConn));
            Opacity = Settings.Opacity;
            Zuege = SettingsIO.ReadData<ZuegeCls>();
            FPNDict = SettingsIO.ReadData<FPNDict>();
            Strecken = SettingsIO.ReadData<Strecken>();
            chkSifa.Checked = Settings.SIFA;
            // The handler is attached after Checked is set from Settings, so loading the setting
            // does not send anything to Zusi.
            chkSifa.CheckedChanged += (_, _) => SetSifa(chkSifa.Checked);
            RefreshZuege();
            ShowZustand();
        };
        FormClosing += (s, e) =>
        {
            // Without Settings, nothing is saved and the connection is not closed.
            if (Settings is null)
                return;
            Settings.Location = Location;
            SettingsIO.WriteData(Settings);
            ZUSIBUGlobals.ZUSIConn?.Close();
        };
        cbZuege.SelectedIndexChanged += (s, e) => ShowBuchfahrplan(cbZuege.SelectedItem as ZugDaten);
        cbPZB.SelectedIndexChanged += (s, e) => SetPZBLevel((PZBController.PZBLevel)cbPZB.SelectedItem);
        btnLoad.Click += (s, e) => LoadInZusi();
        btnData.Click += (s, e) => new DataForm(this).Show(this);
        btnSuche.Click += (s, e) => new FahrtSucheForm(this).Show(this);
        lvBFP.MouseMove += (s, e) => ttHelper.Show(lvBFP.GetItemAt(e.X, e.Y));
        lvBFP.KeyDown += (s, e) =>
        {
            // Picks the last item whose bottom edge is still inside the client area and passes its
            // index to ShowNext.
            var lastVisible = lvBFP.LVItemsVisible.TakeWhile(item => item.Bounds.Bottom <= lvBFP.ClientSize.Height).LastOrDefault();
            if (lastVisible is not null)
                ttHelper.ShowNext(lastVisible.Index);
        };
    }

    private static Label NewLabel(int width) => new() { Width = width, Height = 24, Font = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold), Margin = new Padding(6, 8, 6, 0) };

    /// <summary>
    /// Shows szMsg in the status line for nDuration ms, then BASEMSG; ShowMsgDuration.UntilTheEnd
    /// keeps it until the next message. Safe to call from any thread.
    /// </summary>
    public override void ShowMsg(string szMsg, int nDuration = 10000)
    {
        DoInvoke(this, () =>
        {
            lblMsg.Text = szMsg;
            // The running timer is stopped first, so an earlier message's timeout cannot clear
            // this one early. A duration of 0 or less leaves the message until the next call.
            msgTimer.Stop();
            if (nDuration > 0)
            {
                msgTimer.Interval = nDuration;
                msgTimer.Start();
            }
        });
    }

    public override void AfterConnSuccess()
    {
        // Resets the state and empties received so every gated label shows KEINDATA until fresh
        // values arrive.
        zugZustand.Reset();
        received.Clear();
        lblState.Text = "Connected";
    }

    public void SocketError(object sender, ErrorEventArgs e)
    {
        HandleException(e.GetException());
        lblState.Text = "Not connected";
    }

    /// <summary>
    /// Refills the train list with the trains that the settings do not hide.
    /// </summary>
    internal void RefreshZuege()
    {
        cbZuege.Items.Clear();
        cbZuege.Items.AddRange(Zuege.ApplicableZuege(Settings).ToArray());
    }

    internal void ShowBuchfahrplan(ZugDaten zd)
    {
        ttHelper.Close();
        lvBFP.Items.Clear();
        // ShowBuchfahrplan(null) just empties the list and the info line.
        curRow = -1;
        curZug = zd;
        curBFP = zd is null ? null : new BuchFahrplan(zd);
        lblZugInfo.Text = string.Empty;
        if (curBFP is null)
            return;
        try
        {
            // When Load returns false, the list stays empty and only a message is shown.
            if (!curBFP.Load())
            {
                ShowMsg($"No Buchfahrplan for {zd.FullZugName}");
                return;
            }
        }
        catch (Exception ex)
        {
            HandleException(ex);
            return;
        }
        lblZugInfo.Text = $"{curBFP.MasseStr}  {curBFP.LaengeStr}  {curBFP.MaterieelMaxSpeed} km/h";
        // Rows follow curBFP's order, so a curBFP index is also a row index, which UpdatePosition
        // relies on.
        lvBFP.Items.AddRange(curBFP.Select(RowOf).ToArray());
        // Marks the current position at once if a distance has already been received.
        UpdatePosition();
    }

    private ListViewItem RowOf(BetriebsStelle bs)
    {
        string[] texts = new string[UIConstants.ABF + 1];
        // A MaxKM of 0 leaves the speed column blank.
        texts[0] = bs.MaxKM == 0 ? string.Empty : bs.MaxKM.ToString();
        texts[UIConstants.KM] = ZUSIBUConvert.KMString(bs.KM);
        texts[UIConstants.ICON] = bs.IconSymbol;
        texts[UIConstants.NAME] = bs.Name;
        texts[UIConstants.NAMERECHTS] = bs.NameRechts;
        texts[UIConstants.ENTF] = ZUSIBUConvert.SeparatedNumber(bs.Entfernung);
        // SaegeLinien copies of SAEGELINIE, for example 3 gives three marks and 0 gives an empty
        // cell.
        texts[UIConstants.SAEGELINIE] = new string(BetriebsStelle.SAEGELINIE, bs.SaegeLinien);
        texts[UIConstants.ANK] = TimeText(bs.Ankunft);
        texts[UIConstants.ABF] = TimeText(bs.Abfahrt);
        // Without UseItemStyleForSubItems = false, the per-cell colours and font set below would
        // be ignored.
        var item = new ListViewItem(texts) { Tag = bs, ToolTipText = bs.NameRechts, UseItemStyleForSubItems = false };
        if (bs.IsInverse)
        {
            // Inverse rows swap the list's foreground and background colours in the first column
            // only.
            item.SubItems[0].ForeColor = lvBFP.BackColor;
            item.SubItems[0].BackColor = lvBFP.ForeColor;
        }
        if (bs.Strikeout)
            item.SubItems[UIConstants.NAME].Font = new Font(lvBFP.Font, FontStyle.Strikeout);
        return item;
    }

    private static string TimeText(DateTime time) => time.IsValid() ? time.ToString("HH:mm:ss") : string.Empty;

    internal void LoadInZusi()
    {
        // Does nothing when no train is selected or its FPNPathID is not in FPNDict.
        if (curZug is not null && FPNDict.TryGetValue(curZug.FPNPathID, out var fpnPath))
            ((ZUSIBUConn)ZUSIBUGlobals.ZUSIConn).LoadFP(curZug, fpnPath);
    }

    private void SetSifa(bool bOn)
    {
        Settings.SIFA = bOn;
        if (ZUSIBUGlobals.ZUSIConn.Connected)
            ((ZUSIBUConn)ZUSIBUGlobals.ZUSIConn).SetSIFA(bOn);
    }

    private void SetPZBLevel(PZBController.PZBLevel level)
    {
        pzbController.Level = level;
        // Sends the level only when a connection exists and is connected. The PZB label is redrawn
        // either way.
        if (ZUSIBUGlobals.ZUSIConn?.Connected == true)
            ((ZUSIBUConn)ZUSIBUGlobals.ZUSIConn).SetPZB((short)level);
        ShowZustand();
    }

    /// <summary>
    /// The values come as attributes; the nodes that hold them need nothing of their own.
    /// </summary>
    public void NodeOpened(object sender, NodeEventArgs e)
    {
    }

    /// <summary>
    /// node is the innermost open node, or 0 for an empty path. parent is the one around it, or 0
    /// when there is none.
    /// </summary>
    public void AttributeRead(object sender, AttributeEventArgs e)
    {
        var zz = zugZustand;
        short node = e.Path.LastOrDefault();
        short parent = e.Path.Length > 1 ? e.Path[e.Path.Length - 2] : (short)0;
        if (node == ZUSIBUConstants.DATA_FTD)
        {
            received.Add(e.Id);
            // Every value here is a float in the first four bytes, so shorter data is dropped
            // after its id is recorded.
            if (e.Data.Length < sizeof(float))
                return;
            float value = BitConverter.ToSingle(e.Data, 0);
            switch (e.Id)
            {
                case ZUSIBUConstants.GESCHWINDIGKEIT:
                    zz.LastSpeedM2S = zz.SpeedM2S;
                    zz.SpeedM2S = value;
                    break;
                case ZUSIBUConstants.DRUCKHAUPTLUFTLEITUNG:
                    zz.LastHLLDruck = zz.HLLDruck;
                    zz.HLLDruck = value;
                    // True only when the latest reading is below the previous one, for example 5.0
                    // then 4.8 bar. An equal reading clears it.
                    zz.HllDruckDrop = zz.HLLDruck < zz.LastHLLDruck;
                    break;
                case ZUSIBUConstants.ZUGKRAFTGESAMT:
                case ZUSIBUConstants.ZUGKRAFTSTEUERWAGENGESAMT:
                    zz.ZugKraft = value;
                    // The largest positive force seen scales traction, and the largest negative
                    // one scales braking. For example, -30000 raises MaxBremskraftPoss to at least
                    // 30000.
                    zz.MaxZugkraftPoss = Math.Max(zz.MaxZugkraftPoss, value);
                    zz.MaxBremskraftPoss = Math.Max(zz.MaxBremskraftPoss, -value);
                    break;
                case ZUSIBUConstants.ZUGKRAFTSOLLGESAMT:
                case ZUSIBUConstants.ZUGKRAFTSOLLGESAMT_STEUERWAGEN:
                    zz.ZugKraftSoll = value;
                    break;
                case ZUSIBUConstants.MOTORDREHZHAL:
                case ZUSIBUConstants.MOTORDREHZHAL_STEUERWAGEN:
                    zz.LastDrehzahl = value;
                    break;
                case ZUSIBUConstants.STRECKENHÖCHSTGESCHWINDIGKEIT:
                    zz.MaxSpeed = ZUSIBUConvert.MS2KMH(value);
                    break;
                case ZUSIBUConstants.UHRZEITSTUNDE:
                    zz.Hour = value;
                    break;
                case ZUSIBUConstants.UHRZEITMINUTE:
                    // Uses the Hour last received. Hour 14.5 and minute 7.25 give 14:07:15.
                    zz.CurTime = DateTime.Today.AddHours(Math.Floor(zz.Hour)).AddMinutes(value);
                    break;
                case ZUSIBUConstants.AFB_SOLLGESCHWINDIGKEIT:
                    zz.AFBSpeed = ZUSIBUConvert.MS2KMH(value);
                    break;
                case ZUSIBUConstants.AFB_AN:
                    // Any non-zero float counts as on.
                    zz.AFB = value != 0;
                    break;
                case ZUSIBUConstants.ZURUCKGELEGTERGESAMMTWEG:
                    zz.CurLaufweg = value;
                    // Each new distance moves the marked row and the countdowns.
                    UpdatePosition();
                    break;
                case ZUSIBUConstants.FAHRSTUFE:
                case ZUSIBUConstants.FAHRSTUFE_STEUERWAGEN:
                    // The float is truncated, so 2.7 becomes step 2.
                    zz.FahrStufe = (int)value;
                    break;
                case ZUSIBUConstants.Z_COORD:
                    neigung = zz.NeigungsWinkel(value);
                    break;
            }
        }
        else if (node == ZUSIBUConstants.KNOTE_SIFA && e.Id == 2)
        {
            // Here the node id, not the attribute id, goes into received, and that is what
            // ShowZustand checks for these displays.
            received.Add(node);
            zz.SIFALeuchtet = e.Data[0] != 0;
        }
        else if (node == ZUSIBUConstants.ZUGBEEINFLUSSUNG && e.Id == 1)
        {
            received.Add(node);
            // The state is the int16 in the first two bytes.
            pzbController.State = (PZBController.PZBState)BitConverter.ToInt16(e.Data, 0);
        }
        else if (node == ZUSIBUConstants.STATUS_TUERE)
        {
            received.Add(node);
            if (e.Id == ZUSIBUConstants.TUERE_STATUS_LINKS)
                tuereLinks = e.Data[0];
            else if (e.Id == ZUSIBUConstants.TUERE_STATUS_RECHTS)
                tuereRechts = e.Data[0];
        }
        else if (node == ZUSIBUConstants.KNOTE_FAHRZEUG && parent == ZUSIBUConstants.STATUS_ZUGVERBAND && !zz.LocFound)
        {
            // The first vehicle of the train: its Baureihe, then its drive.
            if (e.Id == 1)
                zz.ActualBaureihe = ZUSIBUConvert.BaureiheAsInt(System.Text.Encoding.UTF8.GetString(e.Data));
            else if (e.Id == 2)
            {
                zz.AntriebsArt = (ZugDaten.AntriebsArt)BitConverter.ToInt16(e.Data, 0);
                // Once the drive is read, LocFound stops later vehicles from overwriting these
                // values until the state is reset.
                zz.LocFound = true;
            }
        }
        // Every attribute redraws all labels, including attributes not handled above.
        ShowZustand();
    }

    private static string TuerText(byte state) => state == 0 ? "zu" : "auf";

    /// <summary>
    /// text is evaluated only once the id has been received, so unset values are never formatted.
    /// </summary>
    private string IfReceived(short id, Func<string> text) => received.Contains(id) ? text() : UIConstants.KEINDATA;

    internal void ShowZustand()
    {
        var zz = zugZustand;
        lblUhr.Text = IfReceived(ZUSIBUConstants.UHRZEITMINUTE, () => zz.CurTime.ToString("HH:mm:ss"));
        lblSpeed.Text = IfReceived(ZUSIBUConstants.GESCHWINDIGKEIT, () => $"{ZUSIBUConvert.MS2KMH(zz.SpeedM2S)}/{zz.MaxSpeed} km/h{(zz.AFB ? $" AFB {zz.AFBSpeed}" : string.Empty)}");
        lblSifa.Text = Settings.SIFAWarnung && zz.SIFALeuchtet ? UIConstants.SIFA : string.Empty;
        // In the Neutral state the label shows PZBMaxSpeed, and otherwise PZBActiveMax.
        lblPZB.Text = $"PZB {(pzbController.State == PZBController.PZBState.Neutral ? pzbController.PZBMaxSpeed : pzbController.PZBActiveMax)}";
        // A force of 0 or more is scaled against the largest traction seen, and a negative one
        // against the largest braking. The bar stays at 0 until that reference is above 0.
        float kraftRef = zz.ZugKraft >= 0 ? zz.MaxZugkraftPoss : zz.MaxBremskraftPoss;
        pbKraft.Value = kraftRef > 0 ? Math.Abs(ZUSIBUConvert.PctOf(zz.ZugKraft, kraftRef)) : 0;
        lblKraft.Text = IfReceived(ZUSIBUConstants.ZUGKRAFTGESAMT, () => (zz.ZugKraft >= 0 ? UIConstants.POWER : UIConstants.BRAKE).ToString());
        // The driving step shows if either the live state or the selected train asks for it.
        lblFahrstufe.Text = zz.DisplayFahrhebel || curZug?.DisplayFahrhebel == true ? IfReceived(ZUSIBUConstants.FAHRSTUFE, () => $"FS {zz.FahrStufe}") : string.Empty;
        lblHll.Text = zz.HllDruckDrop ? $"HLL {zz.HLLDruck:0.00} {UIConstants.DOWN}" : string.Empty;
        // A gradient of 0 leaves the label blank, and the sign picks the up or down arrow.
        lblNeigung.Text = neigung == 0 ? string.Empty : $"{(neigung > 0 ? UIConstants.UP : UIConstants.DOWN)} {Math.Abs(neigung):0.0} %";
        lblTueren.Text = received.Contains(ZUSIBUConstants.STATUS_TUERE) && zz.TuereZeigen ? $"Türen L {TuerText(tuereLinks)} R {TuerText(tuereRechts)}" : string.Empty;
        lblAbweichung.Text = string.Empty;
        // The last row up to the marked one that has a time. With curRow -1, Take(0) gives null,
        // so no deviation is shown.
        var passed = curBFP?.Take(curRow + 1).LastOrDefault(bs => bs.HasAnyDate);
        if (Settings.ZeitabweichungZeigen && passed is not null && received.Contains(ZUSIBUConstants.UHRZEITMINUTE))
        {
            // Departure is preferred over arrival. A clock of 10:03 against 10:00 gives "+3 min",
            // and 09:58:30 gives "-1 min" since minutes are truncated.
            var soll = passed.Abfahrt.IsValid() ? passed.Abfahrt : passed.Ankunft;
            var diff = zz.CurTime.TimeOfDay - soll.TimeOfDay;
            lblAbweichung.Text = $"{(diff < TimeSpan.Zero ? "-" : "+")}{(int)Math.Abs(diff.TotalMinutes)} min";
        }
    }

    /// <summary>
    /// Marks the last row whose LaufWeg is at most CurLaufweg and shows ENTF as EntfBehav says.
    /// </summary>
    private void UpdatePosition()
    {
        var zz = zugZustand;
        var rows = lvBFP.Items;
        if (rows.Count == 0)
            return;
        // The last row whose LaufWeg is at most the distance travelled. LaufWeg 0, 1200 and 3400
        // with CurLaufweg 2000 give row 1. Without a received distance, row is -1.
        int row = received.Contains(ZUSIBUConstants.ZURUCKGELEGTERGESAMMTWEG) ? curBFP.FindLastIndex(bs => bs.LaufWeg <= zz.CurLaufweg) : -1;
        // The selection moves only when the row changes to a valid index.
        if (row != curRow && row >= 0)
        {
            if (curRow >= 0)
                rows[curRow].Selected = false;
            rows[row].Selected = true;
            rows[row].EnsureVisible();
        }
        curRow = row;
        for (int i = 0; i < rows.Count; i++)
        {
            var bs = lvBFP.BetriebStelleAt(i);
            string text = ZUSIBUConvert.SeparatedNumber(bs.Entfernung);
            // Only rows after the marked one count as ahead, and none do while row is -1.
            bool ahead = row >= 0 && i > row;
            switch (Settings.EntfBehav)
            {
                // CountDown shows metres left only for the next row, CountDownAll for every row
                // ahead, and CountDownTime shows the arrival time at the next row. Next LaufWeg
                // 3400 with CurLaufweg 2000 shows 1400, and all other rows keep Entfernung.
                case EntfernungBehavior.CountDown when ahead && i == row + 1:
                case EntfernungBehavior.CountDownAll when ahead:
                    text = ZUSIBUConvert.SeparatedNumber(bs.LaufWeg - zz.CurLaufweg);
                    break;
                case EntfernungBehavior.CountDownTime when ahead && i == row + 1:
                    text = ZUSIBUConvert.TimeAtDest(bs.LaufWeg - zz.CurLaufweg, zz.SpeedM2S, zz.CurTime).ToString("HH:mm:ss");
                    break;
            }
            // Only cells whose text changed are written.
            if (rows[i].SubItems[UIConstants.ENTF].Text != text)
                rows[i].SubItems[UIConstants.ENTF].Text = text;
        }
    }
}
