/*
 * A dialog that collects timetable data from a Zusi data folder and picks which timetables and
 * Baureihen the main window hides. Start saves the folder to Settings and runs ZUSIDataCollector
 * over the main window's Zuege, FPNDict and Strecken. When collecting ends, the main window
 * refreshes its train list and both checked lists are refilled here. Ticking an entry writes the
 * full set of ticked ids to Settings and refreshes the main list at once. The filling flag keeps
 * FillLists' own SetItemChecked calls from being taken as user changes.
 */
using ZUSIBU.Classes;
using ZUSIBU.Common;

namespace ZUSIBU;

/// <summary>
/// Collects the timetable data from a Zusi data folder and chooses the timetables and Baureihen
/// whose trains the main window hides.
/// </summary>
public class DataForm : ZUSIBaseDlg
{
    internal readonly TextBox txtFolder = new() { Width = 360 };
    internal readonly Button btnStart = new() { Text = "Start", AutoSize = true };
    internal readonly Button btnCancel = new() { Text = "Cancel", AutoSize = true };
    internal readonly CheckedListBox clbRoutes = new() { Width = 360, Height = 200, CheckOnClick = true };
    internal readonly CheckedListBox clbBaureihen = new() { Width = 120, Height = 200, CheckOnClick = true };
    private readonly ZUSIBUForm main;
    /// <summary>
    /// Returned by Collect, so Cancel can stop the collection that is running; null until Start has
    /// run once.
    /// </summary>
    private CancellationTokenSource cts;
    private bool filling;

    public DataForm(ZUSIBUForm mainForm)
    {
        main = mainForm;
        Text = "Zusi data";
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        var btnBrowse = new Button { Text = "...", AutoSize = true };
        var pnl = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, Padding = new Padding(6) };
        pnl.Controls.AddRange([new Label { Text = "Zusi data folder", AutoSize = true }, txtFolder, btnBrowse, btnStart, btnCancel]);
        // Breaks the flow after Cancel so the two list captions start a new row.
        pnl.SetFlowBreak(btnCancel, true);
        pnl.Controls.AddRange([new Label { Text = "Hide timetables", Width = 366 }, new Label { Text = "Hide Baureihen", AutoSize = true }]);
        // Breaks after the last caption added (the Baureihen one) so both lists sit together on
        // the row below.
        pnl.SetFlowBreak(pnl.Controls[pnl.Controls.Count - 1], true);
        pnl.Controls.AddRange([clbRoutes, clbBaureihen]);
        Controls.Add(pnl);

        txtFolder.Text = Settings.ZusiDataFolder;
        btnBrowse.Click += (s, e) =>
        {
            using var dlg = new FolderBrowserDialog { SelectedPath = txtFolder.Text };
            if (dlg.ShowDialog(this) == DialogResult.OK)
                txtFolder.Text = dlg.SelectedPath;
        };
        btnStart.Click += (s, e) => Start();
        btnCancel.Click += (s, e) =>
        {
            cts?.Cancel();
            // Start is enabled again right away, without waiting for the completion callback, so a
            // new collection can begin.
            btnStart.Enabled = true;
        };
        clbRoutes.ItemCheck += (s, e) => Ignore(clbRoutes, e, ids => Settings.IgnoreRoutes = ids);
        clbBaureihen.ItemCheck += (s, e) => Ignore(clbBaureihen, e, ids => Settings.IgnoreBaureihen = ids);
        FillLists();
    }

    internal void Start()
    {
        Settings.ZusiDataFolder = txtFolder.Text;
        btnStart.Enabled = false;
        // The completion step goes through DoInvoke on the main window, the way ShowMsg reaches
        // its controls from any thread, and it re-enables Start.
        cts = new ZUSIDataCollector().Collect(main.Zuege, main.FPNDict, main.Strecken, () => DoInvoke(main, () =>
        {
            main.RefreshZuege();
            FillLists();
            btnStart.Enabled = true;
        }));
    }

    /// <summary>
    /// Lists the timetables by id and the Baureihen of the collected trains; ticked ones are
    /// those the settings ignore.
    /// </summary>
    private void FillLists()
    {
        filling = true;
        clbRoutes.Items.Clear();
        // Timetables in ascending id order. Each item is a KeyValuePair, so the list shows "[id,
        // path]". Items.Add returns the new index, which SetItemChecked uses to tick the ids in
        // IgnoreRoutes.
        foreach (var fpn in main.FPNDict.OrderBy(kvp => kvp.Key))
            clbRoutes.SetItemChecked(clbRoutes.Items.Add(new KeyValuePair<int, string>(fpn.Key, fpn.Value)), Settings.IgnoreRoutes.Contains(fpn.Key));
        clbBaureihen.Items.Clear();
        // One item for each distinct Baureihe number among all collected trains, ascending, so
        // trains of the same Baureihe share one entry.
        foreach (int br in main.Zuege.Values.Select(zd => ZUSIBUConvert.BaureiheAsInt(zd.DisplayBaureihe)).Distinct().OrderBy(br => br))
            clbBaureihen.SetItemChecked(clbBaureihen.Items.Add(br), Settings.IgnoreBaureihen.Contains(br));
        filling = false;
    }

    private void Ignore(CheckedListBox list, ItemCheckEventArgs e, Action<int[]> store)
    {
        if (filling)
            return;
        // Timetable items give their key, and Baureihe items are boxed ints.
        int IdOf(object item) => item is KeyValuePair<int, string> fpn ? fpn.Key : (int)item;
        // ItemCheck fires before the box changes, so CheckedIndices still holds the old state. The
        // clicked index is dropped and then added back only if it is being checked. Example: 0 and
        // 2 ticked, 2 unticked, stores only the id of item 0.
        var ids = list.CheckedIndices.Cast<int>().Where(i => i != e.Index).Select(i => IdOf(list.Items[i])).ToList();
        if (e.NewValue == CheckState.Checked)
            ids.Add(IdOf(list.Items[e.Index]));
        store(ids.ToArray());
        // Refreshes the main list so the change shows there at once.
        main.RefreshZuege();
    }
}
