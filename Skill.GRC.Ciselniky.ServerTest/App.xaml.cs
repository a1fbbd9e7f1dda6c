using System.Windows;

namespace Skill.GRC.Ciselniky.ServerTest;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
