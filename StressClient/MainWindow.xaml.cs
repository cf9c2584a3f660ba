/*
 * Creates one StressClient, wraps it in a ClientViewModel that becomes the window's data context,
 * and keeps the Messages list scrolled to its last item when items change or the selection
 * changes. Closing the window disposes the client, then shuts down the application.
 */
namespace StressClient
{
  using System.Windows;
  using System.Collections.Specialized;

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : System.Windows.Window
  {
    #region Members

    private ClientViewModel _Model;
    private StressClient _Client;

    #endregion // Members.

    #region Ctor

    public MainWindow()
    {
      InitializeComponent();
      _Client = new StressClient();
      _Model = new ClientViewModel(_Client);
      this.DataContext = _Model;

      ((INotifyCollectionChanged)Messages.Items).CollectionChanged += MainWindow_CollectionChanged;
    }

    #endregion // Ctor.

    #region Events

    protected override void OnClosed(System.EventArgs e)
    {
      base.OnClosed(e);

      if (_Client != null)
      {
        _Client.Dispose();
      }
      // Ends the whole application, not only this window.
      Application.Current.Shutdown();
    }

    private void MainWindow_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // Here I can set up that the listbox is automating scrolling down when  new thing is added.
      if (!Messages.Items.IsEmpty)
      {
        // Count-1 is the newest entry; the IsEmpty check keeps the index from becoming -1.
        Messages.ScrollIntoView(Messages.Items[Messages.Items.Count-1]);
      }
    }

    private void Messages_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      if (!Messages.Items.IsEmpty)
      {
        Messages.ScrollIntoView(Messages.Items[Messages.Items.Count-1]);
      }
    }
    #endregion // Events.
  }
}
