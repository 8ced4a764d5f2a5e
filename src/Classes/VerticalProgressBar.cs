/*
 * Progress bar created with style bit 0x04 (PBS_VERTICAL), so it fills vertically.
 */
namespace ZUSIBU.Classes;

public class VerticalProgressBar : ProgressBar
{
    protected override CreateParams CreateParams
    {
        get
        {
            CreateParams cp = base.CreateParams;
            cp.Style |= 0x04;
            return cp;
        }
    }
}
