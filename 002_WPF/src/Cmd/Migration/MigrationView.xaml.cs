/*
 * Shows migration progress with three storyboards from the view's resources, driven by SDO status
 * messages that reach the view model. The view starts a flashing and a half-complete animation
 * when it is built. Whenever a migration status message carries a non-empty text, the view model
 * raises onMigFinished, and the view swaps to the complete animation, whose end stops the
 * flashing. The view model also turns a GDI bitmap handle from the message into the Background
 * image. Its two commands send SDO requests out through RequestDataSdo.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZALNORO.Client.Core.Cmd.Managed;
using WPF.Common;
using FieldsAndTopics = ZALNORO.Client.Core.Cmd.Managed.FieldsAndTopics;

namespace WPF.Cmd.Migration
{
    /// <summary>
    /// Interaction logic for MigrationView.xaml
    /// </summary>
    public partial class MigrationView : UserControl
    {
        /// <summary>
        /// Set by the onMigFinished handler and read when the half-complete storyboard ends, so a
        /// finish that arrives before that point still leads to the complete animation.
        /// </summary>
        private bool isCompleted;

        public MigrationView()
        {
            InitializeComponent();

            // Subscription waits for Loaded because the hosting component assigns DataContext only
            // after this constructor returns, so DataContext is still null here.
            Loaded += (s, e) =>
            {
                SubscribePropertiesChanged();
            };


            Storyboard animationFlash = FindResource("StoryboardFlash") as Storyboard;
            Storyboard StoryHalf = FindResource("StoryboardHalfComplete") as Storyboard;
            Storyboard StoryComplete = FindResource("StoryboardComplete") as Storyboard;

            StoryComplete.Completed += (s, e) => animationFlash.Stop();
            // If the half-complete animation runs to its end after the migration has finished, the
            // complete animation starts from here.
            StoryHalf.Completed += (s, e) =>
            {
                var sb = FindResource("StoryboardComplete") as Storyboard;
                if (isCompleted) sb.Begin();
            };

            StoryHalf.Begin();
            animationFlash.Begin();
        }

        private void SubscribePropertiesChanged()
        {

            if ( DataContext is MigrationViewModel vm)
            {
                // Stops the half-complete animation at once and starts the complete one, instead
                // of waiting for the half-complete one to end.
                vm.onMigFinished += () => {
                    isCompleted = true;
                    Storyboard StoryHalf = FindResource("StoryboardHalfComplete") as Storyboard;
                    Storyboard StoryComplete = FindResource("StoryboardComplete") as Storyboard;
                    StoryHalf.Stop();
                    StoryComplete.Begin();
                };

            }

        }

    }

    internal class MigrationViewModel : ViewModelBase, IComponentRequestSdo
    {
        private string _description;
        private System.Windows.Media.Imaging.BitmapSource _background;

        /// <summary>
        /// Releases GDI bitmap handles; OnData uses it for both the incoming handle and the one it
        /// creates.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Outgoing SDO requests; with no subscriber, RequestData drops them without error.
        /// </summary>
        public event RequestDataSdoHandler RequestDataSdo;

        public delegate void MigrationFinishedDelegate();
        public event MigrationFinishedDelegate onMigFinished;

        public MigrationViewModel()
        {
            // CloseCommand sends the migration-done request and ReqNavCommand sends the navigation
            // request.
            CloseCommand = new DelegateCommand(OnFinish, null);
            ReqNavCommand = new DelegateCommand(OnReqHelp, null);
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand ReqNavCommand { get; private set; }

        public string Description
        {
            get { return _description; }
            set { SetField(ref _description, value, "Description"); }
        }

        /// <summary>
        /// Builds a request with SDF_PROVIDER_ID set and topic SDT_IRESSID_NAV, then sends it
        /// through RequestData.
        /// </summary>
        public void OnReqHelp()
        {
            SDO sdo1 = new SDO();
            sdo1.SetAtGrow((FieldsAndTopics.SdoField)FieldsAndTopics.SdoField.SDF_PROVIDER_ID, 0, 1);
            sdo1.Topic = (FieldsAndTopics.SdoTopic)FieldsAndTopics.SdoTopic.SDT_IRESSID_NAV;
            RequestData(sdo1);
        }

        public System.Windows.Media.Imaging.BitmapSource Background
        {
            get { return _background; }
            set
            {
                // Raises the change notification only when a different bitmap reference is
                // assigned.
                if (value != _background)
                {
                    _background = value;
                    RaisePropertyChanged("Background");
                }
            }
        }


        [ZalnoroComponentAttribute(ZalnoroComponentMethod.OnData)]
        public bool OnData(SDO sdo, int? nRequestID)
        {
            // Only migration status messages are handled; every other topic is ignored, and the
            // method returns true either way.
            if (sdo.Topic == (FieldsAndTopics.SdoTopic)FieldsAndTopics.SdoTopic.SDT_IRESSID_MIGRATION_STATUS)
            {
                var msg = SdoHelper.Query(sdo, FieldsAndTopics.SdoField.SDF_MESSAGE, 0, "");
                if (!string.IsNullOrEmpty(msg))
                {
                    // The event is raised before Description changes, so the animation swap begins
                    // before the new text is bound.
                    onMigFinished?.Invoke();
                    Description = SdoHelper.Query(sdo, FieldsAndTopics.SdoField.SDF_MESSAGE, 0, "");
                }


                // A missing SDF_HBITMAP field gives the default 0, which means there is no image
                // to show.
                IntPtr hBitmap = (IntPtr)SdoHelper.Query(sdo, FieldsAndTopics.SdoField.SDF_HBITMAP, 0, 0);
                if (hBitmap != IntPtr.Zero)
                {
                    // Copies the GDI bitmap into a managed Bitmap, so the incoming handle can be
                    // deleted afterwards.
                    var bmp = System.Drawing.Image.FromHbitmap(hBitmap);

                    // Pixels of this opaque grey become transparent in the managed copy.
                    bmp.MakeTransparent(System.Drawing.Color.FromArgb(0xFF, 0xC0, 0xC0, 0xC0));

                    // Creates a new GDI handle that includes the transparency; it must be released
                    // with DeleteObject.
                    var hbmp = bmp.GetHbitmap();

                    // Copies the pixels into a WPF BitmapSource of the same width and height, so
                    // neither GDI handle is needed after this call.
                    Background = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, Int32Rect.Empty, 
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));

                    DeleteObject(hbmp);
                    DeleteObject(hBitmap);
                }
            }

            return true;
        }

        /// <summary>
        /// Sends a request with topic SDT_IRESSID_MIGRATION_DONE and the same provider field as
        /// OnReqHelp.
        /// </summary>
        public void OnFinish()
        {
            SDO sdo1 = new SDO();
            sdo1.SetAtGrow((FieldsAndTopics.SdoField)FieldsAndTopics.SdoField.SDF_PROVIDER_ID, 0, 1);
            sdo1.Topic = (FieldsAndTopics.SdoTopic)FieldsAndTopics.SdoTopic.SDT_IRESSID_MIGRATION_DONE;
            RequestData(sdo1);
        }

        /// <summary>
        /// The flag defaults to false and is passed as the second argument to the subscribers.
        /// </summary>
        private void RequestData(SDO request, bool v = false)
        {
            RequestDataSdo?.Invoke(request, v);
        }
    }
}
