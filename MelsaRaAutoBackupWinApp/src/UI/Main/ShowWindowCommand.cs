/*
 * A command that toggles the main window's visibility; it casts Application.Current.MainWindow to
 * MainWindow, can always execute and never raises CanExecuteChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace MelsaRa.AutoBackup.WinApp.UI.Main
{
  public class ShowWindowCommand : ICommand
  {
    public void Execute(object? parameter)
    {
      MainWindow mainWindow = (MainWindow) Application.Current.MainWindow;
      mainWindow.ToggleVisibility();
    }

    public bool CanExecute(object? parameter)
    {
      return true;
    }

    public event EventHandler? CanExecuteChanged;
  }
}
