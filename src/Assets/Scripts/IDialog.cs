/*
 * What a dialog provides: config, activation with callback, deactivation, button clicks.
 */
using System;

public interface IDialog
{
    DialogConfData GetDialogConfig();
    void Activate(Action<string> callback);
    void Diactivate();
    void ButtonClicked(string name);
}
