// Stand-in for the billing plugin's native Android dialogs (the device's UI): prints them to the console.
using System;

public enum AndroidDialogResult
{
    YES,
    NO,
}

public class AndroidDialog
{
    public Action<AndroidDialogResult> ActionComplete = delegate { };
    private static AndroidDialog open;

    public static AndroidDialog Create(string title, string message)
    {
        Console.WriteLine(title);
        Console.WriteLine(message);
        open = new AndroidDialog();
        return open;
    }

    // The host presses a button of the open dialog, which closes it.
    public static void Press(AndroidDialogResult button)
    {
        AndroidDialog dialog = open;
        open = null;
        dialog.ActionComplete(button);
    }
}

public class AndroidMessage
{
    public static AndroidMessage Create(string title, string message)
    {
        Console.WriteLine(title + ": " + message);
        return new AndroidMessage();
    }
}
