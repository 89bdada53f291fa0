/*
 * Drives a vehicle video inspection screen with six recording slots. Each slot records a clip with
 * the device camera, stores it as video_0N.mp4 in a video-check folder under MyDocuments, and
 * shows a colour taken from the Ok0N status on the shared App.BRIDGE_VIDEO_CHECK.VideoCheck
 * record. RefreshVideoStatus and EnableButtons read that record, and partly reset it, to set the
 * colours, the enabled buttons and whether the finish button is shown; the constructor runs them
 * in that order. Finishing asks for confirmation and uploads to S3, one after another, every slot
 * not already at status 1. It then checks the object count under the check's S3 prefix, marks the
 * record as step 3, saves it through the bridge and navigates back. When Ok06 is 99, slot six is
 * left out of the counts, the checks and the uploads.
 */
using AppGruas.Code.Interfaces;
using AppGruas.Code.Utils;
using AppGruas.Code.Utils.S3;
using AppGruas.Models;
using Acr.UserDialogs;
using Amazon.S3.Transfer;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppGruas.ViewModels
{
    /// <summary>
    /// Keeps no copy of the check record: every status read and write goes straight to
    /// App.BRIDGE_VIDEO_CHECK.VideoCheck, so the values reset here are the ones the finish step
    /// later sees.
    /// </summary>
    public class VideoCheckViewModel : BaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Colour fields hold one of three hex strings, or an empty string when the slot has no
        /// local file. videoCheckColor06Text stays null when Ok06 is 99, because RefreshVideoStatus
        /// then never assigns it.
        /// </summary>
        private string videoCheckLabelText, videoCheckComentarioText, videoCheckColor01Text, videoCheckColor02Text, videoCheckColor03Text, videoCheckColor04Text, videoCheckColor05Text, videoCheckColor06Text;

        /// <summary>
        /// The flags start true, but the constructor overwrites the enable flags and the finish
        /// flag. isVisibleFinalizar is written by RefreshVideoStatus and DisableButtons, and
        /// isVisibleVideoCheck06 changes only in EnableButtons within this class.
        /// </summary>
        private bool isEnabledVideoCheck01 = true, isEnabledVideoCheck02 = true, isEnabledVideoCheck03 = true, isEnabledVideoCheck04 = true, isEnabledVideoCheck05 = true, isEnabledVideoCheck06 = true, isVisibleVideoCheck06 = true, isVisibleFinalizar = true;
        #endregion

        #region Binders
        /// <summary>
        /// Colour for slot 1: "#ff0000", "#228b22", "#ffff00" or empty, as chosen by
        /// RefreshVideoStatus. The other five colour bindings follow the same pattern for their
        /// slot.
        /// </summary>
        public string VideoCheckColor01_Bind
        {
            get => videoCheckColor01Text;
            set => SetValue(ref videoCheckColor01Text, value);
        }

        public string VideoCheckColor02_Bind
        {
            get => videoCheckColor02Text;
            set => SetValue(ref videoCheckColor02Text, value);
        }

        public string VideoCheckColor03_Bind
        {
            get => videoCheckColor03Text;
            set => SetValue(ref videoCheckColor03Text, value);
        }

        public string VideoCheckColor04_Bind
        {
            get => videoCheckColor04Text;
            set => SetValue(ref videoCheckColor04Text, value);
        }

        public string VideoCheckColor05_Bind
        {
            get => videoCheckColor05Text;
            set => SetValue(ref videoCheckColor05Text, value);
        }

        public string VideoCheckColor06_Bind
        {
            get => videoCheckColor06Text;
            set => SetValue(ref videoCheckColor06Text, value);
        }

        /// <summary>
        /// Two-line heading built once in the constructor from the logged-in vehicle's number and
        /// plate.
        /// </summary>
        public string VideoCheckLabelText_Bind
        {
            get => videoCheckLabelText;
            set => SetValue(ref videoCheckLabelText, value);
        }

        /// <summary>
        /// Read once from the check record in the constructor. Edits made through this binding are
        /// not copied back to the record by this class, and the finish step empties the record's
        /// comment.
        /// </summary>
        public string VideoCheckComentarioText_Bind
        {
            get => videoCheckComentarioText;
            set => SetValue(ref videoCheckComentarioText, value);
        }

        /// <summary>
        /// True only when every counted slot has a local file, and false from DisableButtons until
        /// the next RefreshVideoStatus.
        /// </summary>
        public bool IsVisibleFinalizar_Bind
        {
            get => isVisibleFinalizar;
            set => SetValue(ref isVisibleFinalizar, value);
        }

        /// <summary>
        /// A slot is enabled whenever its Ok value is anything but 1, so a clip at status 1 cannot
        /// be re-recorded. The next five enable flags work the same way.
        /// </summary>
        public bool IsEnabledVideoCheck01_Bind
        {
            get => isEnabledVideoCheck01;
            set => SetValue(ref isEnabledVideoCheck01, value);
        }

        public bool IsEnabledVideoCheck02_Bind
        {
            get => isEnabledVideoCheck02;
            set => SetValue(ref isEnabledVideoCheck02, value);
        }

        public bool IsEnabledVideoCheck03_Bind
        {
            get => isEnabledVideoCheck03;
            set => SetValue(ref isEnabledVideoCheck03, value);
        }

        public bool IsEnabledVideoCheck04_Bind
        {
            get => isEnabledVideoCheck04;
            set => SetValue(ref isEnabledVideoCheck04, value);
        }

        public bool IsEnabledVideoCheck05_Bind
        {
            get => isEnabledVideoCheck05;
            set => SetValue(ref isEnabledVideoCheck05, value);
        }

        public bool IsEnabledVideoCheck06_Bind
        {
            get => isEnabledVideoCheck06;
            set => SetValue(ref isEnabledVideoCheck06, value);
        }

        /// <summary>
        /// Slot six is hidden, not merely disabled, when Ok06 is 99. DisableButtons leaves this
        /// flag as it is.
        /// </summary>
        public bool IsVisibleVideoCheck06_Bind
        {
            get => isVisibleVideoCheck06;
            set => SetValue(ref isVisibleVideoCheck06, value);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Reads App.BRIDGE_LOGIN.vehiculo and App.BRIDGE_VIDEO_CHECK.VideoCheck directly, so both
        /// must be set before this view model is created or the constructor throws a
        /// NullReferenceException.
        /// </summary>
        public VideoCheckViewModel()
        {
            VideoCheckLabelText_Bind = "VEHÍCULO Nº " + App.BRIDGE_LOGIN.vehiculo.Numero + "\n\nMATRÍCULA: " + App.BRIDGE_LOGIN.vehiculo.Matricula;

            VideoCheckComentarioText_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Comentario;

            // RefreshVideoStatus must run before EnableButtons because it writes 0 into Ok0N for
            // missing files. For example, Ok02 = 1 with no video_02.mp4 becomes 0, so
            // EnableButtons then enables slot two.
            RefreshVideoStatus();
            EnableButtons();
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each expression-bodied getter builds a new RelayCommand every time it is read. The six
        /// slot commands differ only in the slot number they pass to CreateVideoCheckMethod.
        /// </summary>
        public ICommand VideoCheckCommand01_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(VideoCheck01Method);
        public ICommand VideoCheckCommand02_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(VideoCheck02Method);
        public ICommand VideoCheckCommand03_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(VideoCheck03Method);
        public ICommand VideoCheckCommand04_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(VideoCheck04Method);
        public ICommand VideoCheckCommand05_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(VideoCheck05Method);
        public ICommand VideoCheckCommand06_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(VideoCheck06Method);
        public ICommand FinalizarCommand_Bind => new CommunityToolkit.Mvvm.Input.RelayCommand(FinalizarMethod);
        #endregion

        #region Methods
        /// <summary>
        /// Derives the enabled state from the shared record alone, without looking at files. It
        /// does not touch the finish button, so callers pair it with RefreshVideoStatus to restore
        /// that.
        /// </summary>
        private void EnableButtons()
        {
            IsEnabledVideoCheck01_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok01 != 1;
            IsEnabledVideoCheck02_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok02 != 1;
            IsEnabledVideoCheck03_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok03 != 1;
            IsEnabledVideoCheck04_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok04 != 1;
            IsEnabledVideoCheck05_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok05 != 1;
            IsEnabledVideoCheck06_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 != 1;
            // A value of 99 exempts slot six. The same value makes RefreshVideoStatus expect five
            // videos and makes the finish step skip the sixth check and upload.
            IsVisibleVideoCheck06_Bind = App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 != 99;
        }

        /// <summary>
        /// Turns off all six slot buttons and hides the finish button while a submission runs. Slot
        /// six's visibility is left as it is.
        /// </summary>
        private void DisableButtons()
        {
            IsEnabledVideoCheck01_Bind = false;
            IsEnabledVideoCheck02_Bind = false;
            IsEnabledVideoCheck03_Bind = false;
            IsEnabledVideoCheck04_Bind = false;
            IsEnabledVideoCheck05_Bind = false;
            IsEnabledVideoCheck06_Bind = false;
            IsVisibleFinalizar_Bind = false;
        }

        /// <summary>
        /// The slot handlers map buttons to slot numbers 1 to 6, which become the two-digit part of
        /// the local file name.
        /// </summary>
        private void VideoCheck01Method()
        {
            CreateVideoCheckMethod(1);
        }

        private void VideoCheck02Method()
        {
            CreateVideoCheckMethod(2);
        }

        private void VideoCheck03Method()
        {
            CreateVideoCheckMethod(3);
        }

        private void VideoCheck04Method()
        {
            CreateVideoCheckMethod(4);
        }

        private void VideoCheck05Method()
        {
            CreateVideoCheckMethod(5);
        }

        private void VideoCheck06Method()
        {
            CreateVideoCheckMethod(6);
        }

        /// <summary>
        /// Parameterless wrapper so the finish command can bind to the async void submission
        /// routine.
        /// </summary>
        private void FinalizarMethod()
        {
            FinaliceVideoCheckMethod();
        }

        /// <summary>
        /// Recomputes every slot colour and the finish button from two inputs: whether video_0N.mp4
        /// exists in the local folder, and the slot's Ok0N value. With the file present, 0 gives
        /// yellow, 1 green and 2 red, and any other value keeps the previous colour. A missing file
        /// clears the colour and writes 0 back to the shared record, discarding its earlier status.
        /// </summary>
        private void RefreshVideoStatus()
        {
            string videoName01 = "video_" + 1.ToString("00") + ".mp4";
            string videoName02 = "video_" + 2.ToString("00") + ".mp4";
            string videoName03 = "video_" + 3.ToString("00") + ".mp4";
            string videoName04 = "video_" + 4.ToString("00") + ".mp4";
            string videoName05 = "video_" + 5.ToString("00") + ".mp4";
            string videoName06 = "video_" + 6.ToString("00") + ".mp4";
            // Same folder that CreateVideoCheckMethod writes to and FinaliceVideoCheckMethod reads
            // from. The three paths are built separately and must stay identical.
            string folderPath = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)), "video-check");

            int CntVideos = 0;
            // Number of files the finish button needs; lowered to 5 when slot six is exempt.
            int TotalVideos = 6;

            string Red = "#ff0000";
            // An empty string, so a slot without a file gets no colour value at all rather than a
            // white hex code.
            string White = string.Empty;
            string Green = "#228b22";
            string Yellow = "#ffff00";

            #region Update Videos Colors
            // A slot counts toward CntVideos whenever its file exists, whatever its status, so a
            // red clip at status 2 still counts as present.
            if (File.Exists(Path.Combine(folderPath, videoName01)))
            {
                switch (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok01)
                {
                    case 0:
                        VideoCheckColor01_Bind = Yellow;
                        break;
                    case 1:
                        VideoCheckColor01_Bind = Green;
                        break;
                    case 2:
                        VideoCheckColor01_Bind = Red;
                        break;
                }
                CntVideos++;
            }
            else
            {
                VideoCheckColor01_Bind = White;
                // Writing 0 here makes later EnableButtons calls enable this slot, and lets the
                // finish step upload the slot once it has been recorded again.
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok01 = 0;
            }

            if (File.Exists(Path.Combine(folderPath, videoName02)))
            {
                switch (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok02)
                {
                    case 0:
                        VideoCheckColor02_Bind = Yellow;
                        break;
                    case 1:
                        VideoCheckColor02_Bind = Green;
                        break;
                    case 2:
                        VideoCheckColor02_Bind = Red;
                        break;
                }
                CntVideos++;
            }
            else
            {
                VideoCheckColor02_Bind = White;
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok02 = 0;
            }

            if (File.Exists(Path.Combine(folderPath, videoName03)))
            {
                switch (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok03)
                {
                    case 0:
                        VideoCheckColor03_Bind = Yellow;
                        break;
                    case 1:
                        VideoCheckColor03_Bind = Green;
                        break;
                    case 2:
                        VideoCheckColor03_Bind = Red;
                        break;
                }
                CntVideos++;
            }
            else
            {
                VideoCheckColor03_Bind = White;
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok03 = 0;
            }

            if (File.Exists(Path.Combine(folderPath, videoName04)))
            {
                switch (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok04)
                {
                    case 0:
                        VideoCheckColor04_Bind = Yellow;
                        break;
                    case 1:
                        VideoCheckColor04_Bind = Green;
                        break;
                    case 2:
                        VideoCheckColor04_Bind = Red;
                        break;
                }
                CntVideos++;
            }
            else
            {
                VideoCheckColor04_Bind = White;
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok04 = 0;
            }

            if (File.Exists(Path.Combine(folderPath, videoName05)))
            {
                switch (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok05)
                {
                    case 0:
                        VideoCheckColor05_Bind = Yellow;
                        break;
                    case 1:
                        VideoCheckColor05_Bind = Green;
                        break;
                    case 2:
                        VideoCheckColor05_Bind = Red;
                        break;
                }
                CntVideos++;
            }
            else
            {
                VideoCheckColor05_Bind = White;
                App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok05 = 0;
            }

            // With Ok06 at 99 the sixth file is neither checked nor counted, and
            // VideoCheckColor06_Bind keeps whatever value it had before.
            if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 != 99)
            {
                if (File.Exists(Path.Combine(folderPath, videoName06)))
                {
                    switch (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06)
                    {
                        case 0:
                            VideoCheckColor06_Bind = Yellow;
                            break;
                        case 1:
                            VideoCheckColor06_Bind = Green;
                            break;
                        case 2:
                            VideoCheckColor06_Bind = Red;
                            break;
                    }
                    CntVideos++;
                }
                else
                {
                    VideoCheckColor06_Bind = White;
                    App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 = 0;
                }
            }
            else
            {
                TotalVideos = 5;
            }
            #endregion

            #region Update Finalizar Visibility
            // With Ok06 = 99 and files 1 to 5 present, the count is 5 of 5 and finish is shown.
            // With Ok06 = 0 and files 1 to 4 and 6 present, the count is 5 of 6 and finish stays
            // hidden.
            if (CntVideos == TotalVideos)
            {
                IsVisibleFinalizar_Bind = true;
            }
            else
            {
                IsVisibleFinalizar_Bind = false;
            }
            #endregion
        }

        /// <summary>
        /// Records one clip for the given slot and stores it over any earlier file for that slot.
        /// Because the method is async void, callers cannot await it, and its exceptions are caught
        /// here and logged through MyUtil.SaveLogAsyncV2.
        /// </summary>
        private async void CreateVideoCheckMethod(int videoNumber)
        {
            try
            {
                StoreVideoOptions options = new StoreVideoOptions
                {
                    DesiredLength = TimeSpan.FromMinutes(2),
                    Quality = VideoQuality.Low
                };

                MediaFile recordedVideo = await CrossMedia.Current.TakeVideoAsync(options);

                // A null capture result leaves the existing local file and the slot colour
                // untouched.
                if (recordedVideo != null)
                {
                    IGalleryService gallery = DependencyService.Get<IGalleryService>(DependencyFetchTarget.GlobalInstance);
                    // The name must come out as video_0N.mp4 to match what RefreshVideoStatus and
                    // FinaliceVideoCheckMethod look for.
                    string videoName = "video_" + MyUtil.FormatToZero(videoNumber.ToString(), 2) + ".mp4";
                    string folderPath = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)), "video-check");
                    string completePath = Path.Combine(folderPath, videoName);
                    // The old clip is deleted before saving. If saving then fails, the slot has no
                    // file, and the next refresh resets its Ok value to 0.
                    if (File.Exists(completePath))
                    {
                        File.Delete(completePath);
                    }
                    // The capture stream is disposed when the using block ends, after
                    // SaveVideoStreamToDisk has completed.
                    using (Stream recordedVideoStream = recordedVideo.GetStream())
                    if (recordedVideoStream != null)
                    {
                        // IGalleryService receives only the file name. It must write into the
                        // video-check folder for RefreshVideoStatus and the upload step to find
                        // the clip.
                        await gallery.SaveVideoStreamToDisk(recordedVideoStream, videoName);

                        // Refreshing recolours the slot from its existing Ok value, which this
                        // method does not change. A slot at status 2 therefore stays red after it
                        // is re-recorded.
                        RefreshVideoStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al crear el vídeo", true);
            }
        }

        /// <summary>
        /// Submits the check in order: confirm with the user, verify the local files, upload
        /// pending clips to S3 one at a time, verify the remote count, then update the record and
        /// leave the page. The finally block hides the loading dialog on every exit, including
        /// early returns and exceptions.
        /// </summary>
        private async void FinaliceVideoCheckMethod()
        {
            try
            {
                // The buttons are disabled first so a second tap cannot start a parallel
                // submission. They are enabled again on the "No" path and when the count check in
                // S3 fails; after another early return or an exception they stay disabled.
                DisableButtons();

                // Answering No takes the else branch, which re-enables the slots and restores the
                // finish button's visibility.
                if (await UserDialogs.Instance.ConfirmAsync("Se va a proceder al envío de los vídeos para su aprobación." +
                    "\n\nPor favor, si ahora mismo no dispone de una buena cobertura móvil cancele la operación e inténtelo en otro momento." +
                    "\n\nLo ideal sería realizar esta operación conectado a una red Wifi." +
                    "\n\n¿Desea proceder con la solicitud de aprobación?", "ATENCIÓN!!", "Sí", "No"))
                {
                    await UserDialogs.Instance.AlertAsync("Esta operación puede tomar algún tiempo." +
                    "\n\nPor favor, mientras el proceso se esté ejecutando...." +
                    "\n\n- NO APAGUE EL MÓVIL" +
                    "\n\n- NO CIERRE LA APLICACIÓN" +
                    "\n\n- EVITE ZONAS DE MALA COBERTURA", "Aviso", "Aceptar");

                    #region Get Video Path
                    string videoName01 = "video_" + 1.ToString("00") + ".mp4";
                    string videoName02 = "video_" + 2.ToString("00") + ".mp4";
                    string videoName03 = "video_" + 3.ToString("00") + ".mp4";
                    string videoName04 = "video_" + 4.ToString("00") + ".mp4";
                    string videoName05 = "video_" + 5.ToString("00") + ".mp4";
                    string videoName06 = "video_" + 6.ToString("00") + ".mp4";
                    string folderPath = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)), "video-check");
                    string completePath01 = Path.Combine(folderPath, videoName01);
                    string completePath02 = Path.Combine(folderPath, videoName02);
                    string completePath03 = Path.Combine(folderPath, videoName03);
                    string completePath04 = Path.Combine(folderPath, videoName04);
                    string completePath05 = Path.Combine(folderPath, videoName05);
                    string completePath06 = Path.Combine(folderPath, videoName06);
                    #endregion

                    #region Check files
                    // The first five local files are required even when a slot's Ok value is 1 and
                    // that file will not be uploaded.
                    if ((!File.Exists(completePath01)) || (!File.Exists(completePath02)) || (!File.Exists(completePath03)) || (!File.Exists(completePath04)) || (!File.Exists(completePath05)))
                    {
                        await UserDialogs.Instance.AlertAsync("Se ha producido un error al enviar los vídeos", "Aviso", "Aceptar");
                        return;
                    }
                    // Slot six's file is required only when the slot is not exempt (Ok06 != 99).
                    if ((App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 != 99) && (!File.Exists(completePath06)))
                    {
                        await UserDialogs.Instance.AlertAsync("No se ha podido encontrar el Vídeo CABESTRANTE + CINCHAS", "Aviso", "Aceptar");
                        return;
                    }
                    #endregion

                    #region Create data
                    // Fecha_inicio must be exactly in dd/MM/yyyy form, or ParseExact throws a
                    // FormatException that lands in the catch block. The start date, not the
                    // current date, drives the S3 folders and the remote file names.
                    DateTime fechaDT = DateTime.ParseExact(App.BRIDGE_VIDEO_CHECK.VideoCheck.Fecha_inicio, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    // Builds the _yyyyMMdd part of each remote file name from the parsed start
                    // date, passing the year, month and day through MyUtil.FormatToZero with
                    // widths 4, 2 and 2.
                    string dateString = "_" + MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + MyUtil.FormatToZero(fechaDT.Day.ToString(), 2);
                    string videoFileName = string.Empty;
                    string filePath = string.Empty;
                    #endregion

                    #region Send Video01
                    // Slots at status 1 are skipped, so only clips that have not reached that
                    // status are sent.
                    if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok01 != 1)
                    {
                        UserDialogs.Instance.ShowLoading("Tenga Paciencia...\n\nSubiendo Video RUEDAS");
                        // Remote name: "video_", the user Id and the vehicle Id (each through
                        // FormatToZero with width 8), the date part, then "_01.mp4". Slots 2 to 6
                        // differ only in this suffix.
                        videoFileName = "video_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString(), 8) +
                        "_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString(), 8) +
                        dateString +
                        "_01.mp4";
                        // Key layout: s3Environment/yyyy/video-check/vehiculos/MM/dd/ followed by
                        // the check Id at width 8 and the file name. Every slot shares this
                        // prefix, which the later count check lists.
                        filePath = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/" +
                        videoFileName;

                        // A new TransferUtility is created for each upload around the shared
                        // OperationsS3.clientS3.
                        TransferUtility trfUtility1 = new TransferUtility(OperationsS3.clientS3);
                        // PartSize 6291456 is 6 × 1024 × 1024 bytes, used when the transfer is
                        // split into parts. Objects are stored with S3-managed AES256 server-side
                        // encryption.
                        TransferUtilityUploadRequest request1 = new TransferUtilityUploadRequest
                        {
                            BucketName = OperationsS3.bucketName,
                            FilePath = completePath01,
                            Key = filePath,
                            PartSize = 6291456,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        // Progress events only reach DisplayProgress, which writes to the console;
                        // the loading dialog's text does not change during the upload.
                        request1.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);
                        
                        // Awaiting each upload keeps the uploads sequential. A failed upload
                        // throws into the catch block, and the later slots are not attempted.
                        await trfUtility1.UploadAsync(request1);
                    }
                    #endregion

                    #region Send Video02
                    // Slots 2 to 5 repeat the slot 1 steps with their own local file, file-name
                    // suffix and loading message.
                    if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok02 != 1)
                    {
                        UserDialogs.Instance.ShowLoading("Tenga Paciencia...\n\nSubiendo Video NIVELES");
                        videoFileName = "video_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString(), 8) +
                        "_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString(), 8) +
                        dateString +
                        "_02.mp4";
                        filePath = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/" +
                        videoFileName;

                        TransferUtility trfUtility2 = new TransferUtility(OperationsS3.clientS3);
                        TransferUtilityUploadRequest request2 = new TransferUtilityUploadRequest
                        {
                            BucketName = OperationsS3.bucketName,
                            FilePath = completePath02,
                            Key = filePath,
                            PartSize = 6291456,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        request2.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);

                        await trfUtility2.UploadAsync(request2);
                    }
                    #endregion

                    #region Send Video03
                    if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok03 != 1)
                    {
                        UserDialogs.Instance.ShowLoading("Tenga Paciencia...\n\nSubiendo Video EXTERIOR");
                        videoFileName = "video_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString(), 8) +
                        "_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString(), 8) +
                        dateString +
                        "_03.mp4";
                        filePath = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/" +
                        videoFileName;

                        TransferUtility trfUtility3 = new TransferUtility(OperationsS3.clientS3);
                        TransferUtilityUploadRequest request3 = new TransferUtilityUploadRequest
                        {
                            BucketName = OperationsS3.bucketName,
                            FilePath = completePath03,
                            Key = filePath,
                            PartSize = 6291456,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        request3.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);
                        
                        await trfUtility3.UploadAsync(request3);
                    }
                    #endregion

                    #region Send Video04
                    if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok04 != 1)
                    {
                        UserDialogs.Instance.ShowLoading("Tenga Paciencia...\n\nSubiendo Video INTERIOR");
                        videoFileName = "video_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString(), 8) +
                        "_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString(), 8) +
                        dateString +
                        "_04.mp4";
                        filePath = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/" +
                        videoFileName;

                        TransferUtility trfUtility4 = new TransferUtility(OperationsS3.clientS3);
                        TransferUtilityUploadRequest request4 = new TransferUtilityUploadRequest
                        {
                            BucketName = OperationsS3.bucketName,
                            FilePath = completePath04,
                            Key = filePath,
                            PartSize = 6291456,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        request4.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);

                        await trfUtility4.UploadAsync(request4);
                    }
                    #endregion

                    #region Send Video05
                    if (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok05 != 1)
                    {
                        UserDialogs.Instance.ShowLoading("Tenga Paciencia...\n\nSubiendo Video HERRAMIENTAS");
                        videoFileName = "video_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString(), 8) +
                        "_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString(), 8) +
                        dateString +
                        "_05.mp4";
                        filePath = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/" +
                        videoFileName;

                        TransferUtility trfUtility5 = new TransferUtility(OperationsS3.clientS3);
                        TransferUtilityUploadRequest request5 = new TransferUtilityUploadRequest
                        {
                            BucketName = OperationsS3.bucketName,
                            FilePath = completePath05,
                            Key = filePath,
                            PartSize = 6291456,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        request5.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);

                        await trfUtility5.UploadAsync(request5);
                    }
                    #endregion

                    #region Send Video06
                    // The expected count starts at 5 and becomes 6 only when slot six is uploaded
                    // in this run. Ok06 = 0 gives 6, while Ok06 = 99 and Ok06 = 1 both give 5.
                    int TotalVideos = 5;
                    // Slot six is uploaded only when it is neither at status 1 nor exempt.
                    if ((App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 != 1) && (App.BRIDGE_VIDEO_CHECK.VideoCheck.Ok06 != 99))
                    {
                        UserDialogs.Instance.ShowLoading("Tenga Paciencia...\n\nSubiendo Video CABESTRANTE + CINCHAS");
                        videoFileName = "video_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id.ToString(), 8) +
                        "_" +
                        MyUtil.FormatToZero(App.BRIDGE_LOGIN.loginResponse.UsuarioV2.Id_veh.ToString(), 8) +
                        dateString +
                        "_06.mp4";
                        filePath = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/" +
                        videoFileName;

                        TransferUtility trfUtility6 = new TransferUtility(OperationsS3.clientS3);
                        TransferUtilityUploadRequest request6 = new TransferUtilityUploadRequest
                        {
                            BucketName = OperationsS3.bucketName,
                            FilePath = completePath06,
                            Key = filePath,
                            PartSize = 6291456,
                            ServerSideEncryptionMethod = Amazon.S3.ServerSideEncryptionMethod.AES256
                        };
                        request6.UploadProgressEvent += new EventHandler<UploadProgressArgs>(DisplayProgress);

                        await trfUtility6.UploadAsync(request6);

                        TotalVideos++;
                    }
                    #endregion

                    #region Update API
                    // Same prefix as every upload key, ending in a slash, so the listing covers
                    // only this check's folder.
                    string s3Path = App.BRIDGE_LOGIN.s3Environment + "/" +
                        MyUtil.FormatToZero(fechaDT.Year.ToString(), 4) + "/video-check/vehiculos/" +
                        MyUtil.FormatToZero(fechaDT.Month.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(fechaDT.Day.ToString(), 2) + "/" +
                        MyUtil.FormatToZero(App.BRIDGE_VIDEO_CHECK.VideoCheck.Id.ToString(), 8) + "/";
                    // If fewer objects than expected are listed, the failure is logged and the
                    // method returns with the slots re-enabled and the colours refreshed. The
                    // record is not updated, so the user can submit again.
                    if (await OperationsS3.ListFiles(s3Path) < TotalVideos)
                    {
                        await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name, "Error. No se han podido subir todos los vídeos", true);
                        EnableButtons();
                        RefreshVideoStatus();
                        return;
                    }
                    // The end date is written with the invariant culture, as the start date is
                    // parsed, so both keep the slashes whatever the device's culture.
                    string fecha = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    // Step 3, the end date and an emptied comment are set on the shared record and
                    // then saved by Update. The record only reaches this point after the count
                    // check passes.
                    App.BRIDGE_VIDEO_CHECK.VideoCheck.Paso = 3;
                    App.BRIDGE_VIDEO_CHECK.VideoCheck.Fecha_fin = fecha;
                    App.BRIDGE_VIDEO_CHECK.VideoCheck.Comentario = string.Empty;
                    await App.BRIDGE_VIDEO_CHECK.Update();
                    #endregion

                    #region Navegar atrás
                    // Hides the loading dialog before the completion alert is shown; finally calls
                    // HideLoading again.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Se completado el proceso.", "Muchas Gracias", "Aceptar");
                    // The shared record is cleared before the menu reloads and the page is popped,
                    // so no code after this line may read VideoCheck.
                    App.BRIDGE_VIDEO_CHECK.VideoCheck = null;
                    await GlobalViewModel.GetInstance().MenuVM.RefreshMenuData();
                    await Application.Current.MainPage.Navigation.PopAsync();
                    #endregion
                }
                else
                {
                    EnableButtons();
                    RefreshVideoStatus();
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialogs, file checks, date parsing, uploads, remote listing or
                // record update are all logged here with an error title.
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + ex.Message, "Error al finalizar la Video Revisión", true);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Progress handler shared by all six upload requests; it only prints the event arguments
        /// to the console.
        /// </summary>
        private void DisplayProgress(object sender, UploadProgressArgs args)
        {
            Console.WriteLine(args);
        }
        #endregion
    }
}
