/*
 * An element type with no fields beyond BaseElement; the type alone tells it apart.
 */
namespace AppTurismo.Model.Elements
{
    public class QRCodeScannerElement : BaseElement
	{
    }
}
