namespace CyriLio.Interfaces;

/// <summary>
/// Platform service (DependencyService) that closes the soft keyboard.
/// </summary>
public interface IKeyboardHelper
{
    void HideKeyboard();
}
