using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls.Video
{
    /// <summary>
    /// Icon that runs a command when tapped
    /// </summary>
    public class IconButton : Image
    {
        public IconButton(string icon, ICommand command)
        {
            Source = icon;
            Aspect = Aspect.AspectFit;
            // A tap runs the command with no parameter. The image does nothing else on its own.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = command });
        }
    }
}
