/*
 * Shows tooltips for list rows as small borderless popup forms that do not take focus, with at
 * most one open at a time. Show replaces the current popup unless that row's popup is already
 * visible. ShowNext picks the lowest row with tooltip text between the top visible row and a given
 * index and shows it, or closes the popup when no row qualifies.
 */
namespace ZUSIBU.Classes;

internal class ListViewToolTipHelper(LVBuchfahrplan listView)
{
    private readonly LVBuchfahrplan _listView = listView;

    private ZToolTip? _toolTip;

    /// <summary>
    /// Every ShowNext call resets this, so a call less than 400 ms after the previous one does
    /// nothing, and a steady run of such calls never acts.
    /// </summary>
    private DateTime _lastNext = DateTime.MinValue;

    public void Show(ListViewItem? lvItem)
    {
        if (lvItem is null || string.IsNullOrEmpty(lvItem.ToolTipText) || ((_toolTip?.Tag as ListViewItem) == lvItem && (_toolTip?.Visible ?? false))) return;
        Close();
        _toolTip = new ZToolTip(this, _listView, lvItem);
        _toolTip.Show(_listView.FindForm());
    }

    public void ShowNext(int lastIndex)
    {
        if ((DateTime.Now - _lastNext).TotalMilliseconds >= 400 && _listView?.TopItem is not null)
        {
            // Take covers the rows from TopItem through lastIndex, e.g. top 10 and lastIndex 14
            // give rows 10 to 14. While a popup is visible, only rows above its row qualify, so
            // repeated calls step upward.
            var nextItem =
            _listView.LVItemsVisible.Take(lastIndex - _listView.TopItem.Index + 1)
                .Where(item => !string.IsNullOrEmpty(item.ToolTipText) && (_toolTip?.Visible != true || item.Index < ((ListViewItem)_toolTip.Tag!).Index))
                .LastOrDefault();
            if (nextItem is not null)
            {
                Show(nextItem);
            }
            else
            {
                Close();
            }
        }
        _lastNext = DateTime.Now;
    }
    public void Close() => _toolTip?.Close();

    private class ZToolTip : Form
    {
        private readonly System.Windows.Forms.Timer closeTimer = new();

        public ZToolTip(ListViewToolTipHelper ttHelper, ListView lv, ListViewItem lvItem, int duration = 3000)
        {
            var lblTip = new Label()
            {
                AutoSize = true,
                Text = string.IsNullOrEmpty(lvItem.ToolTipText) ? "**no tooltip**" : lvItem.ToolTipText,
                MaximumSize = new Size(lv.Width / 2, 0),
                Location = new Point(1, 1),
                TextAlign = ContentAlignment.MiddleCenter
            };
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.LightYellow;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(2);
            Height = lblTip.Height;
            Width = lblTip.Width;
            Tag = lvItem;

            Controls.Add(lblTip);

            var offset = lv.Columns[0].Width +
                         lv.Columns[1].Width +
                         lv.Columns[2].Width +
                         TextRenderer.MeasureText(lvItem.SubItems[3].Text, lvItem.Font).Width;

            var loc = lvItem.Position;
            loc.X += offset;
            loc.Y -= (Height - lblTip.Height) / 2; // to place ToolTip in-line with center
            Location = lv.PointToScreen(loc);

            // Attempt to cancel closeTimer if this form is closing before timer done
            FormClosing += (s, e) => closeTimer.Stop();

            // Ticks call the helper's Close, which closes whatever popup is current at that
            // moment. Stopping the timer on FormClosing keeps a replaced popup from later closing
            // its successor.
            closeTimer.Interval = duration;
            closeTimer.Tick += (s, e) =>
            {
                ttHelper.Close();
            };

            closeTimer.Start();
        }

        /// <summary>
        /// The popup appears without taking focus from the main form.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= 0x80;  // WS_EX_TOOLWINDOW - invisible to ALT+TAB
                return createParams;
            }
        }
    }
}
