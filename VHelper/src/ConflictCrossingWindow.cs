// Crossing / CrossingOSM maintenance dialog.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using VHelper;

// Crossing / CrossingOSM maintenance dialog; exact correspondence is persisted through the current project.
internal sealed class ConflictCrossingWindow : Window
{
    /// <summary>
    /// Host that carries out lock checks, password lookup, crossing checks, import, saving and 3D
    /// conversion; this window only collects input and redraws its view afterwards.
    /// </summary>
    readonly IMainView owner;
    /// <summary>
    /// Fixed at construction; Import, Remove and the conversion do nothing unless the owner still
    /// reports this same network as current.
    /// </summary>
    readonly VISSIMNetwork net;
    readonly VHelperFile proj;
    readonly CheckBox chkAuto;
    readonly TextBlock txtInfo;
    readonly Button btnCheck,btnImport,btnRemove,btnGo;
    /// <summary>
    /// gridCross shows the network's findings, while gridGrade shows the project's stored overrides
    /// rewrapped as findings, so both grids can share the columns built by MakeGrid.
    /// </summary>
    readonly TabControl tabs;readonly DataGrid gridCross,gridGrade;
    /// <summary>
    /// The owner, network and project are required and throw ArgumentNullException when null. The
    /// layout is built in code: a docked top panel, a docked bottom button row and, added last, the
    /// tab control that fills the remaining space.
    /// </summary>
    internal ConflictCrossingWindow(IMainView w,VISSIMNetwork n,VHelperFile p,Window ow,System.Windows.Media.ImageSource icon,RequestNavigateEventHandler nav)
    {
        owner=w??throw new ArgumentNullException(nameof(w));net=n??throw new ArgumentNullException(nameof(n));proj=p??throw new ArgumentNullException(nameof(p));
        Title="Crossing / CrossingOSM";Owner=ow;Icon=icon;Width=790;Height=520;MinWidth=640;MinHeight=420;WindowStartupLocation=WindowStartupLocation.CenterOwner;
        var root=new DockPanel{Margin=new Thickness(14)};Content=root;
        var top=new StackPanel{Margin=new Thickness(0,0,0,12)};DockPanel.SetDock(top,Dock.Top);root.Children.Add(top);
        top.Children.Add(new TextBlock{Text="The network and OSM data can offer ambiguous or complementary information about grade separation. VHelper uses this dialog only to review unresolved Crossing / grade-separation cases in the current network and OSM data. Each automatic check rebuilds them from current data; they are not assumed to become complete while one VISSIM file, a project, or an OSM cache is being edited.",TextWrapping=TextWrapping.Wrap});
        chkAuto=new CheckBox{Content="Check automatically after network and OSM modification",Margin=new Thickness(0,8,0,0),ToolTip="If unchecked, VHelper will not automatically fetch a new OSM snapshot merely because the network changed. OSM data already in the current project may still be used; create CrossingOSM overrides by hand if that data is insufficient."};
        // The two-way binding with a PropertyChanged trigger writes each click straight into the
        // project, which raises the PropertyChanged event handled further down and refreshes the
        // info text.
        chkAuto.SetBinding(ToggleButton.IsCheckedProperty,new System.Windows.Data.Binding(nameof(VHelperFile.AutomaticallyDownloadCrossingOsm)){Source=proj,Mode=System.Windows.Data.BindingMode.TwoWay,UpdateSourceTrigger=System.Windows.Data.UpdateSourceTrigger.PropertyChanged});
        top.Children.Add(chkAuto);
        txtInfo=new TextBlock{Foreground=System.Windows.Media.Brushes.DimGray,TextWrapping=TextWrapping.Wrap,Margin=new Thickness(0,4,0,0)};top.Children.Add(txtInfo);
        var buttons=new DockPanel{Margin=new Thickness(0,8,0,0)};top.Children.Add(buttons);
        btnCheck=new Button{Content="Check crossings",Padding=new Thickness(8,3,8,3),Margin=new Thickness(0,0,6,0)};
        btnImport=new Button{Content="Import OsmCrossings.json...",Padding=new Thickness(8,3,8,3),Margin=new Thickness(0,0,6,0)};
        btnRemove=new Button{Content="Remove selected override",Padding=new Thickness(8,3,8,3),Margin=new Thickness(0,0,6,0)};
        DockPanel.SetDock(btnCheck,Dock.Left);buttons.Children.Add(btnCheck);DockPanel.SetDock(btnImport,Dock.Left);buttons.Children.Add(btnImport);DockPanel.SetDock(btnRemove,Dock.Left);buttons.Children.Add(btnRemove);
        top.Children.Add(new TextBlock{Text="To affect assignment and route-finding in VISSIM, VHelper applies the project-approved CrossingOSM set to intersection structures. Created Bridge/Tunnel connectors do not yet support route assignment directly.",Foreground=System.Windows.Media.Brushes.DimGray,Margin=new Thickness(0,4,0,0),TextWrapping=TextWrapping.Wrap});
        var osm=new TextBlock{Foreground=System.Windows.Media.Brushes.DimGray,Margin=new Thickness(0,4,0,0),TextWrapping=TextWrapping.Wrap};osm.Inlines.Add("Exact crossing information currently depends on the ");
        var bod=new Hyperlink(new Run("OpenStreetMap Overpass API /interpreter"))
        {NavigateUri=new Uri("https://wiki.openstreetmap.org/wiki/Overpass_API")};
        var playground=new Hyperlink(new Run("playground"))
        { NavigateUri=new Uri("https://overpass-api.de/api/interpreter")};
        // A Hyperlink inside a plain Window does not open anything on its own, so the caller's
        // navigation handler is attached to both links.
        bod.RequestNavigate+=nav;playground.RequestNavigate+=nav;osm.Inlines.Add(bod);osm.Inlines.Add(" or its ");osm.Inlines.Add(playground);top.Children.Add(osm);
        var bottom=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,Margin=new Thickness(0,10,0,0)};DockPanel.SetDock(bottom,Dock.Bottom);root.Children.Add(bottom);
        var goTo=new Button{Content="Go to selected crossing",Padding=new Thickness(8,3,8,3),Margin=new Thickness(0,0,8,0)};
        btnGo=new Button{Content="Re-run 3D conversion",Padding=new Thickness(8,3,8,3),Margin=new Thickness(0,0,8,0)};
        // IsCancel lets Esc activate this button, and its Click handler closes the window.
        var close=new Button{Content="Close",Padding=new Thickness(16,3,16,3),IsCancel=true};
        bottom.Children.Add(goTo);bottom.Children.Add(btnGo);bottom.Children.Add(close);
        // The tab control must be the last child of the DockPanel, because only the last child
        // fills the space left by the docked panels.
        tabs=new TabControl();root.Children.Add(tabs);
        gridCross=MakeGrid();gridGrade=MakeGrid();
        tabs.Items.Add(new TabItem{Header="Crossing / CrossingOSM",Content=gridCross});tabs.Items.Add(new TabItem{Header="Confirmed / rejected",Content=gridGrade});
        PropertyChangedEventHandler changed=(_,e)=>{if(e.PropertyName==nameof(VHelperFile.AutomaticallyDownloadCrossingOsm))Refresh();};
        // The handler is removed on Closed because the project outlives the window; without this,
        // a closed window would stay referenced and keep refreshing. Refresh runs once here so the
        // grids are filled before the window is first shown.
        proj.PropertyChanged+=changed;Closed+=(s,e)=>proj.PropertyChanged-=changed;Refresh();
        btnCheck.Click+=CheckAsync;btnImport.Click+=Import;goTo.Click+=(s,e)=>Go(s,null);btnGo.Click+=Rerun;btnRemove.Click+=Remove;close.Click+=(s,e)=>Close();gridCross.MouseDoubleClick+=Go;
    }
    /// <summary>
    /// This disables the check, import, remove and rerun buttons and the checkbox while
    /// asynchronous work runs, which blocks overlapping operations. The go-to and close buttons
    /// stay enabled.
    /// </summary>
    void SetBusy(bool busy){btnCheck.IsEnabled=btnImport.IsEnabled=btnRemove.IsEnabled=btnGo.IsEnabled=chkAuto.IsEnabled=!busy;}
    /// <summary>
    /// With datasets present, the newest creation time is shown in local time; for example, two
    /// datasets created at 08:00 and 09:30 UTC show the 09:30 one converted to local time.
    /// </summary>
    void Refresh(){var ds=net.StoredPackages;txtInfo.Text=ds.Count>0?"Automatic CrossingOSM dataset: "+ds.Max(d=>d.CreatedUtc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")+".":"No automatic CrossingOSM dataset is loaded.";
        if(ds.Count==0&&!proj.AutomaticallyDownloadCrossingOsm)txtInfo.Text="The network has not changed since the last saved CrossingOSM check. VHelper will continue using the CrossingOSM data already in this project; add manual/imported overrides here if that data is insufficient.";
        // An override counts as still exact only when it has a geometry signature, its conflict
        // area ID is still in net.ConflictAreas, and the recomputed hash of that area equals the
        // stored signature. Otherwise it is marked for recheck. A null override list shows as an
        // empty grid.
        gridCross.ItemsSource=net.GradeSeparatedFindings.ToList();gridGrade.ItemsSource=(proj.GradeSeparatedCrossings??new List<ConflictCrossingOverride>()).Select(o=>new GradeSeparatedConflictFinding{ConflictAreaID=o.ConflictAreaID,Links=o.LinkA+" / "+o.LinkB,Evidence=!string.IsNullOrEmpty(o.GeometrySignature)&&net.ConflictAreas.TryGetValue(o.ConflictAreaID,out var a)&&o.GeometrySignature==ConflictCrossingResolver.ComputeConflictHash(net,a)?"Exact conflict pair is still present":"Exact conflict pair must be rechecked"}).ToList();}
    /// <summary>
    /// Returns before showing any dialog if the main file is locked or no password has been
    /// entered, so nothing is made busy in those cases.
    /// </summary>
    async void CheckAsync(object sender,RoutedEventArgs e){if(owner.IsBusy())return;if(string.IsNullOrWhiteSpace(owner.GetCurrentFilePath())){MessageBox.Show(this,"Enter a password before checking crossings.");return;}
        // ShowDialog returns a nullable bool, and only an explicit true continues; cancelling or
        // closing the file dialog leaves the window unchanged.
        var dlg=new Microsoft.Win32.OpenFileDialog{Title="Select the VISSIM file to check",Filter="Supported VISSIM network (*.fzp;*.inpx)|*.fzp;*.inpx"};if(dlg.ShowDialog(this)!=true)return;var pass=owner.GetCurrentFilePath();SetBusy(true);owner.BeginBusy();
        // The grids are redrawn only when the owner reports success. Errors are shown as a
        // warning, and the finally block always clears both busy states.
        try{if(await owner.ImportAndReplaceAsync(net,dlg.FileName,pass))Refresh();}
        catch(Exception ex){MessageBox.Show(this,ex.Message,"Crossing check",MessageBoxButton.OK,MessageBoxImage.Warning);}
        finally{owner.EndBusy();SetBusy(false);}
    }
    /// <summary>
    /// Requires that the file is unlocked, that this network is current for the owner's current
    /// project, and that the user confirms with OK. Import failures are reported without closing
    /// the window.
    /// </summary>
    void Import(object s,RoutedEventArgs e)
    {if(owner.IsBusy()||!owner.IsCurrentNetwork(net,owner.GetCurrentFilePath()))return;if(MessageBox.Show(this,RuntimeGuard.Lookup(1924414558),RuntimeGuard.Lookup(1924414766),MessageBoxButton.OKCancel,MessageBoxImage.Question)!=MessageBoxResult.OK)return;try{owner.ResetNetwork(net);Refresh();}catch(Exception ex){MessageBox.Show(this,ex.Message,"Import Crossing",MessageBoxButton.OK,MessageBoxImage.Warning);}}
    /// <summary>
    /// With no override selected, this switches to the second tab so the user can pick one.
    /// RemoveAll drops every override sharing the selected conflict area ID, including duplicates,
    /// before the project state is saved and the grids are redrawn.
    /// </summary>
    void Remove(object s,RoutedEventArgs e){if(owner.IsBusy()||!ReferenceEquals(owner.GetNetwork(),net))return;if(!(gridGrade.SelectedItem is GradeSeparatedConflictFinding f)){tabs.SelectedIndex=1;return;}proj.GradeSeparatedCrossings.RemoveAll(o=>o.ConflictAreaID==f.ConflictAreaID);owner.ValidateConflictAreas();Refresh();}
    void Rerun(object s,RoutedEventArgs e){RunConversion(false);}
    void RerunAll(object s,RoutedEventArgs e){RunConversion(true);}
    /// <summary>
    /// Both rerun handlers come here, and the flag passes through unchanged to the owner's
    /// conversion. Failures are logged through NLog and shown, and the finally block always
    /// re-enables the controls.
    /// </summary>
    async void RunConversion(bool all){if(owner.IsBusy()||!ReferenceEquals(owner.GetNetwork(),net))return;SetBusy(true);txtInfo.Text=RuntimeGuard.Lookup(1924413630);try{await owner.ToggleAnalysisAsync(all);Refresh();}catch(Exception ex){AppUtilities.Log.Error(ex,RuntimeGuard.Lookup(1924413649));MessageBox.Show(this,ex.Message,"3D conversion",MessageBoxButton.OK,MessageBoxImage.Warning);}finally{SetBusy(false);}}
    /// <summary>
    /// Any missing piece silently ends the jump: no selection, an unknown conflict area, or either
    /// road not found. The issue is placed at the first mitered offset point of the two polylines,
    /// or at road A's midpoint when that list is empty.
    /// </summary>
    void Go(object s,MouseButtonEventArgs e){if(!(gridCross.SelectedItem is GradeSeparatedConflictFinding f)||!net.ConflictAreas.TryGetValue(f.ConflictAreaID,out var area))return;var a=net.GetRoad(area.Link1);var b=net.GetRoad(area.Link2);if(a==null||b==null)return;var s2=RoadGeometry.ComputeMiteredOffsetPoints(a.GetPolyline(),b.GetPolyline(),false);var issue=new ReviewIssue();issue.SetConflictAreaId(area.ID);issue.SetLocation(s2.Count>0?s2[0]:a.GetMidpoint());owner.HighlightIssue(issue);}
    static DataGrid MakeGrid()
    {
        // Both grids are read-only with single selection; their columns bind by property name, so
        // every item must expose ConflictAreaID, Links and Evidence, and Evidence takes the
        // remaining width.
        var g=new DataGrid{AutoGenerateColumns=false,IsReadOnly=true,CanUserAddRows=false,CanUserDeleteRows=false,SelectionMode=DataGridSelectionMode.Single};
        g.Columns.Add(new DataGridTextColumn{Header="Conflict area",Binding=new System.Windows.Data.Binding("ConflictAreaID"),Width=DataGridLength.Auto});
        g.Columns.Add(new DataGridTextColumn{Header="Links",Binding=new System.Windows.Data.Binding("Links"),Width=DataGridLength.Auto});
        g.Columns.Add(new DataGridTextColumn{Header="Evidence",Binding=new System.Windows.Data.Binding("Evidence"),Width=new DataGridLength(1,DataGridLengthUnitType.Star)});
        return g;
    }
}
