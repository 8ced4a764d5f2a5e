/*
 * Plain holder for a target distance, a target speed and an active flag.
 */
namespace ZUSIBU.Classes;
class LZBDaten
{
    public float ZielWeg;
    public float ZielGeschw;
    public bool Activ;
}
