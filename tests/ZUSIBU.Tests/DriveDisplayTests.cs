/*
 * Feeds cab values straight into the form's AttributeRead, as if read under Zusi's DATA_FTD node,
 * and checks speed, clock, current row, deviation, the Sifa and PZB labels, the force bar and how
 * each EntfernungBehavior fills the distance column. Driving sets a shared point on RE 10:
 * 08:05:30, 25 m/s and 1500 m covered.
 */
using ZUSIBU.Classes;
using ZUSIBU.Classes.ZUSITCPSocket;
using ZUSIBU.Common;
using static ZUSIBU.Tests.TestSupport;

namespace ZUSIBU.Tests;

public class DriveDisplayTests
{
    static readonly short[] FTD = [1, ZUSIBUConstants.DATA_FTD];

    /// <summary>
    /// Passes a null sender and a float payload, with no socket in between.
    /// </summary>
    static void Feed(ZUSIBUForm form, short id, float value) => form.AttributeRead(null, new AttributeEventArgs(FTD, id, BitConverter.GetBytes(value)));

    static ZUSIBUForm Driving(EntfernungBehavior entfBehav)
    {
        var form = Collected();
        form.Settings.EntfBehav = entfBehav;
        form.ShowBuchfahrplan(form.Zuege["RE 10"]);
        Feed(form, ZUSIBUConstants.UHRZEITSTUNDE, 8);
        Feed(form, ZUSIBUConstants.UHRZEITMINUTE, 5.5f);
        Feed(form, ZUSIBUConstants.GESCHWINDIGKEIT, 25);
        Feed(form, ZUSIBUConstants.ZURUCKGELEGTERGESAMMTWEG, 1500);
        return form;
    }

    static string Entf(ZUSIBUForm form) => string.Join("|", form.lvBFP.Items.Cast<ListViewItem>().Select(i => i.SubItems[UIConstants.ENTF].Text));

    static string N(double n) => ZUSIBUConvert.SeparatedNumber(n);

    [Fact]
    public void ZusiDataShowSpeedTimeAndCurrentRow()
    {
        var form = Collected();
        form.ShowZustand();
        Assert.Equal(UIConstants.KEINDATA, form.lblSpeed.Text);
        form = Driving(EntfernungBehavior.CountDownAll);
        Assert.Equal("90/0 km/h", form.lblSpeed.Text);
        Assert.Equal("08:05:30", form.lblUhr.Text);
        // Summing the distance column puts the rows at 0, 1200, 3650, 4000, 6000 and 9000 m, so
        // 1500 m falls after row 1, and at 6100 m below it is row 4.
        Assert.Equal([1], form.lvBFP.SelectedIndices.Cast<int>());
        // The Ahof departure was 08:00 and the clock reads 08:05:30, shown as +5 min.
        Assert.Equal("+5 min", form.lblAbweichung.Text);

        Feed(form, ZUSIBUConstants.ZURUCKGELEGTERGESAMMTWEG, 6100);
        Assert.Equal([4], form.lvBFP.SelectedIndices.Cast<int>());

        form.AttributeRead(null, new AttributeEventArgs([1, 10, ZUSIBUConstants.KNOTE_SIFA], 2, [1]));
        Assert.Equal(UIConstants.SIFA, form.lblSifa.Text);
        form.Settings.SIFAWarnung = false;
        form.ShowZustand();
        Assert.Equal(string.Empty, form.lblSifa.Text);

        // Before any PZB state arrives the label reads PZB 160, and the 1000 Hz state turns it to
        // 85.
        Assert.Equal("PZB 160", form.lblPZB.Text);
        form.AttributeRead(null, new AttributeEventArgs([1, 10, ZUSIBUConstants.ZUGBEEINFLUSSUNG], 1, BitConverter.GetBytes((short)PZBController.PZBState._1000Hz)));
        Assert.Equal("PZB 85", form.lblPZB.Text);

        Feed(form, ZUSIBUConstants.ZUGKRAFTGESAMT, 200000);
        Feed(form, ZUSIBUConstants.ZUGKRAFTGESAMT, -50000);
        Feed(form, ZUSIBUConstants.ZUGKRAFTGESAMT, 100000);
        // The bar shows 50 for 100000 after a pull of 200000, and 50 for -25000 after a brake
        // force of -50000, which fits scaling by the largest force seen in each direction; the
        // label tells pull from brake.
        Assert.Equal((50, UIConstants.POWER.ToString()), (form.pbKraft.Value, form.lblKraft.Text));
        Feed(form, ZUSIBUConstants.ZUGKRAFTGESAMT, -25000);
        Assert.Equal((50, UIConstants.BRAKE.ToString()), (form.pbKraft.Value, form.lblKraft.Text));
    }

    [Fact]
    public void EntfBehavDecidesTheDistanceColumn()
    {
        string loaded = string.Join("|", new[] { 0, 1200, 2450, 350, 2000, 3000 }.Select(n => N(n)));
        Assert.Equal(loaded, Entf(Driving(EntfernungBehavior.Constant)));
        // CountDown changes only the next row: 3650 minus 1500 leaves 2150.
        Assert.Equal($"{N(0)}|{N(1200)}|{N(2150)}|{N(350)}|{N(2000)}|{N(3000)}", Entf(Driving(EntfernungBehavior.CountDown)));
        // CountDownAll keeps adding the following rows: 2150 + 350 = 2500, + 2000 = 4500, + 3000 =
        // 7500.
        Assert.Equal($"{N(0)}|{N(1200)}|{N(2150)}|{N(2500)}|{N(4500)}|{N(7500)}", Entf(Driving(EntfernungBehavior.CountDownAll)));
        // CountDownTime puts a time in the next row instead: 2150 m at 25 m/s takes 86 s, and
        // 08:05:30 plus 86 s is 08:06:56.
        Assert.Equal($"{N(0)}|{N(1200)}|08:06:56|{N(350)}|{N(2000)}|{N(3000)}", Entf(Driving(EntfernungBehavior.CountDownTime)));
    }

    [Fact]
    public void NeigungsWinkelRules()
    {
        var zz = new ZugZustand { CurLaufweg = 100 };
        // The first call and a call with no distance covered both give 0.
        Assert.Equal(0, zz.NeigungsWinkel(10));
        Assert.Equal(0, zz.NeigungsWinkel(20));
        zz.CurLaufweg = 200;
        // The expected values are the height change per 100 m since the previous call, so rising
        // 0.5 m over 100 m gives 0.5.
        Assert.Equal(0.5f, zz.NeigungsWinkel(20.5f), 3);
        zz.CurLaufweg = 300;
        // A 0.04 m step gives 0.
        Assert.Equal(0, zz.NeigungsWinkel(20.54f));
        zz.CurLaufweg = 400;
        // A 6.06 m step also gives 0, yet 26.6 is still kept as the previous height, so 21.7
        // afterwards gives -4.9.
        Assert.Equal(0, zz.NeigungsWinkel(26.6f));
        zz.CurLaufweg = 500;
        Assert.Equal(-4.9f, zz.NeigungsWinkel(21.7f), 3);
    }
}
