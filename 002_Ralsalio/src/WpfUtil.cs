using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Ralsalio
{
    /// <summary>
    /// Resource access and WPF helpers shared by all applications.
    /// ReadResource, ResourceStream and IsInDesignMode are also used by the card model and the
    /// database, which run without WPF (e.g. under Mono), so their bodies name no WPF type; the
    /// WPF work of IsInDesignMode sits in a separate method that is only called when WPF is loaded.
    /// </summary>
    public static class WpfUtil
    {
        private static bool? mIsInDesignMode;

        /// <summary>
        /// Text of an embedded resource of this assembly, by its path below src with '/'
        /// separators (e.g. "Sql/Ralsalio/Queries/Downloads.sql"); null when there is no such
        /// resource.
        /// </summary>
        public static string ReadResource(string Path)
        {
            using (Stream Stream = ResourceStream(Path))
            {
                if (Stream == null) { return null; }

                using (StreamReader Reader = new StreamReader(Stream))
                {
                    return Reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Stream of an embedded resource of this assembly, by its path below src with '/'
        /// separators; null when there is no such resource.
        /// </summary>
        public static Stream ResourceStream(string Path)
        {
            return typeof(WpfUtil).Assembly.GetManifestResourceStream(Path.Replace('\\', '/'));
        }

        /// <summary>
        /// True when running inside a XAML designer. Without WPF loaded in the process (services,
        /// jobs, Mono) this is false and no WPF assembly is touched.
        /// </summary>
        public static bool IsInDesignMode
        {
            get
            {
                if (mIsInDesignMode == null)
                {
                    bool WpfLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
                    mIsInDesignMode = WpfLoaded && DesignerIsInDesignMode();
                }
                return mIsInDesignMode.Value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool DesignerIsInDesignMode()
        {
            return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        /// <summary>
        /// Processes all pending dispatcher work (rendering included) before returning.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame Frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f)
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), Frame);
            Dispatcher.PushFrame(Frame);
        }

        /// <summary>
        /// First element named Name in the visual tree below Root (Root included); null if none.
        /// </summary>
        public static FrameworkElement FindByName(string Name, DependencyObject Root)
        {
            if (Root == null) { return null; }

            FrameworkElement Element = Root as FrameworkElement;
            if (Element != null && Element.Name == Name) { return Element; }

            for (int Index = 0; Index < VisualTreeHelper.GetChildrenCount(Root); Index++)
            {
                FrameworkElement Found = FindByName(Name, VisualTreeHelper.GetChild(Root, Index));
                if (Found != null) { return Found; }
            }
            return null;
        }

        /// <summary>
        /// First element of Type (or derived from it) in the visual tree below Root (Root included);
        /// null if none.
        /// </summary>
        public static DependencyObject FindByType(Type Type, DependencyObject Root)
        {
            if (Root == null) { return null; }

            if (Type.IsInstanceOfType(Root)) { return Root; }

            for (int Index = 0; Index < VisualTreeHelper.GetChildrenCount(Root); Index++)
            {
                DependencyObject Found = FindByType(Type, VisualTreeHelper.GetChild(Root, Index));
                if (Found != null) { return Found; }
            }
            return null;
        }

        /// <summary>
        /// First descendant of type T named ChildName (any T when ChildName is empty); null if none.
        /// </summary>
        public static T FindChild<T>(DependencyObject Parent, string ChildName) where T : DependencyObject
        {
            if (Parent == null) { return null; }

            for (int Index = 0; Index < VisualTreeHelper.GetChildrenCount(Parent); Index++)
            {
                DependencyObject Child = VisualTreeHelper.GetChild(Parent, Index);
                T Typed = Child as T;
                if (Typed != null)
                {
                    FrameworkElement Element = Child as FrameworkElement;
                    if (string.IsNullOrEmpty(ChildName) || (Element != null && Element.Name == ChildName)) { return Typed; }
                }

                T Found = FindChild<T>(Child, ChildName);
                if (Found != null) { return Found; }
            }
            return null;
        }

        /// <summary>
        /// Nearest ancestor of Type (or derived from it) above Child in the visual tree, following
        /// the logical parent where there is no visual one; null if none.
        /// </summary>
        public static DependencyObject FindParentByType(Type Type, DependencyObject Child)
        {
            DependencyObject Current = Child == null ? null : ParentOf(Child);
            while (Current != null)
            {
                if (Type.IsInstanceOfType(Current)) { return Current; }
                Current = ParentOf(Current);
            }
            return null;
        }

        /// <summary>
        /// First descendant of type T (breadth first); null if none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject Parent) where T : DependencyObject
        {
            if (Parent == null) { return null; }

            Queue<DependencyObject> Pending = new Queue<DependencyObject>();
            Pending.Enqueue(Parent);
            while (Pending.Count > 0)
            {
                DependencyObject Current = Pending.Dequeue();
                for (int Index = 0; Index < VisualTreeHelper.GetChildrenCount(Current); Index++)
                {
                    DependencyObject Child = VisualTreeHelper.GetChild(Current, Index);
                    if (Child is T) { return (T)Child; }
                    Pending.Enqueue(Child);
                }
            }
            return null;
        }

        /// <summary>
        /// Every descendant of type T in the visual tree below Parent.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject Parent) where T : DependencyObject
        {
            if (Parent == null) { yield break; }

            for (int Index = 0; Index < VisualTreeHelper.GetChildrenCount(Parent); Index++)
            {
                DependencyObject Child = VisualTreeHelper.GetChild(Parent, Index);
                if (Child is T) { yield return (T)Child; }

                foreach (T Descendant in FindVisualChildren<T>(Child))
                {
                    yield return Descendant;
                }
            }
        }

        /// <summary>
        /// Topmost FrameworkElement of the visual tree Element is in (Element itself at the top).
        /// </summary>
        public static FrameworkElement GetRoot(DependencyObject Element)
        {
            FrameworkElement Root = Element as FrameworkElement;
            DependencyObject Current = Element;
            while (Current != null)
            {
                if (Current is FrameworkElement) { Root = (FrameworkElement)Current; }
                Current = Current is Visual ? VisualTreeHelper.GetParent(Current) : null;
            }
            return Root;
        }

        /// <summary>
        /// Plays a sound resource of the application (path relative to its assembly, e.g.
        /// "Resources/Notifications/Reminder3.wav") without waiting for it to finish.
        /// </summary>
        public static void Play(string Path)
        {
            System.Windows.Resources.StreamResourceInfo Info = Application.GetResourceStream(new Uri(Path, UriKind.Relative));
            if (Info == null) { return; }

            System.Media.SoundPlayer Player = new System.Media.SoundPlayer(Info.Stream);
            Player.Play();
        }

        /// <summary>
        /// Image resource (WPF Resource build action) of the calling assembly, by its absolute path
        /// in that assembly, e.g. "/Resources/Ribbon/32/mycards.png".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage ResourceBitmapImage(string Path)
        {
            string AssemblyName = Assembly.GetCallingAssembly().GetName().Name;
            // Touching PackUriHelper registers the pack:// scheme where no WPF Application exists
            // (e.g. inside the Outlook add-in).
            string Scheme = System.IO.Packaging.PackUriHelper.UriSchemePack;
            Uri Source = new Uri(string.Format("pack://application:,,,/{0};component/{1}", AssemblyName, Path.TrimStart('/')), UriKind.Absolute);
            return new BitmapImage(Source);
        }

        private static DependencyObject ParentOf(DependencyObject Child)
        {
            DependencyObject Parent = null;
            if (Child is Visual || Child is System.Windows.Media.Media3D.Visual3D)
            {
                Parent = VisualTreeHelper.GetParent(Child);
            }
            if (Parent == null && Child is FrameworkElement)
            {
                Parent = ((FrameworkElement)Child).Parent;
            }
            if (Parent == null && Child is FrameworkContentElement)
            {
                Parent = ((FrameworkContentElement)Child).Parent;
            }
            return Parent;
        }
    }
}
