/*
 * Holds an annotation text together with a KM position and a Zugnummer value.
 */
namespace ZUSIBU.Classes
{
    public class Annotation
    {
        public string AnnotationText { get; set; }
        public float KM;
        public string Zugnummer { get; set; }
    }
}
