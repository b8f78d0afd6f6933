/*
 * Element type that adds a settable Source string to the members shared through BaseElement.
 */
namespace AppTurismo.Model.Elements
{
    public class WebviewElement : BaseElement
    {
        public string Source { get; set; }
    }
}
