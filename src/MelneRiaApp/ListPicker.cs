namespace MelneRiaApp
{
    /// <summary>
    /// The app's own list picker, declared in XAML as local:ListPicker (TaskPage's recurrence
    /// picker); it behaves as the toolkit's ListPicker.
    /// </summary>
    public class ListPicker : Microsoft.Phone.Controls.ListPicker
    {
    }
}
