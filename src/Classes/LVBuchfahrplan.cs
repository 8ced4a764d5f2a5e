/*
 * ListView that turns on DoubleBuffering when constructed; each row's Tag holds a BetriebsStelle,
 * and LVItemsVisible yields the rows from the top visible one to the end.
 */
namespace ZUSIBU.Classes;
public class LVBuchfahrplan : ListView
{
    public LVBuchfahrplan()
    {
        this.DoubleBuffering(true);
    }

    public IEnumerable<ListViewItem> LVItemsVisible => Items.Cast<ListViewItem>().Skip(TopItem?.Index ?? 0);
    public BetriebsStelle? BetriebStelleAt(int index)
    {
        return (BetriebsStelle?)Items[index].Tag;
    }
}
