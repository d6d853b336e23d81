using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CoreGraphics;
using EnCore;
using EnCore.IOC;
using Foundation;
using UIKit;

namespace Example
{
    /// <summary>
    /// A table cell of the app that shows a name.
    /// </summary>
    public class NameCell : BindableTableViewCell<string>
    {
        public UILabel NameLabel { get; } = new UILabel();

        public override void BindItem(string viewModel) => NameLabel.Text = viewModel;

        protected override nfloat CalculateHeight(string viewModel, nfloat width) => 44;
    }

    /// <summary>
    /// Makes the app's cells, which only the app knows.
    /// </summary>
    public class ViewFactory : IViewFactory
    {
        public object CreateView(string type, string kind) => kind == "tableviewcell" ? new NameCell() : null;
    }

    /// <summary>
    /// The app's module: registers its view factory.
    /// </summary>
    public class AppModule : Module
    {
        public override void Load() => Container.Register<IViewFactory>(new ViewFactory());
    }

    /// <summary>
    /// What an app's start does: run the bootstrapper, bind views to frames, then a user types a
    /// name and taps Add, and the main run loop runs the work queued for the main thread.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Bootstrapper.Run(new AppModule());

            var name = new ValueEditorFrame<string> { DisplayHint = "Your name" };
            var greeting = new ValueEditorFrame<string> { Text = "Nobody yet" };
            var names = new ObservableCollection<string> { "Grace" };
            var list = new ListFrame<string> { DataSource = names };
            // The command finishes its work on the main thread, as an app's save would.
            var add = new CommandFrame(() => Task.Delay(10).OnContinueOnUI(() =>
            {
                names.Add(name.Text);
                greeting.Text = $"Hello, {name.Text}!";
            }));

            var field = new UITextField();
            var label = new UILabel();
            var button = new UIButton();
            var table = new UITableView(new CGRect(0, 0, 320, 480));
            field.BindFrame(name);
            label.BindFrame(greeting);
            button.BindFrame(add);
            table.BindFrame(list);

            field.BecomeFirstResponder();
            field.InsertText("Ada");
            field.ResignFirstResponder();
            button.SendActionForControlEvents(UIControlEvent.TouchUpInside);
            NSRunLoop.Main.RunUntil(NSDate.FromTimeIntervalSinceNow(0.2));

            Console.WriteLine($"text field: {field.Text} (hint: {field.Placeholder})");
            Console.WriteLine($"label: {label.Text}");
            foreach (var row in table.IndexPathsForVisibleRows)
                Console.WriteLine($"table row {row.Row}: {((NameCell)table.CellAt(row)).NameLabel.Text}");
        }
    }
}
