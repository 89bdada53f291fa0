/*
 * Lets the driver attach, replace or remove up to four photos on the breakdown held in
 * App.BRIDGE_AVERIAS.AveriaFoto, which is shared, so photos survive leaving and reopening this
 * page. The constructor turns each stored byte array into an image, or shows the placeholder
 * foto.png when the slot is null. A tap on an image sends its slot number through
 * SelectFotoCommand_Bind to SelectFotoMethod. That method asks for a source, then either clears
 * the slot or gets a MediaFile from the gallery or camera, copies its bytes into the slot and
 * shows the new image. Failures are logged and not rethrown.
 */
using AppGruas.Code.Utils;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace AppGruas.ViewModels
{
    /// <summary>
    /// Edits the four photo slots of App.BRIDGE_AVERIAS.AveriaFoto; each image shown mirrors the
    /// byte array stored in its slot.
    /// </summary>
    public class AveriasFotoViewModel : BaseViewModel
    {
        #region Atributos
        /// <summary>
        /// Each image source mirrors one of the four slots: a stream over its bytes when set, or
        /// the placeholder.
        /// </summary>
        private ImageSource averiaFotoImageSource1;
        private ImageSource averiaFotoImageSource2;
        private ImageSource averiaFotoImageSource3;
        private ImageSource averiaFotoImageSource4;
        /// <summary>
        /// Every path that reaches the null check in SelectFotoMethod either overwrites this field
        /// or clears it first, so a photo from an earlier tap is never saved a second time.
        /// </summary>
        private MediaFile file;
        private string averiaFotoLabelText;
        /// <summary>
        /// Holds the image built for the latest picked file until it is bound to the chosen slot.
        /// </summary>
        private ImageSource imageSelected;
        #endregion
        #region Binding
        /// <summary>
        /// Fixed hint telling the driver that tapping a photo changes it.
        /// </summary>
        public string AveriaFotoLabelText_Bind
        {
            get { return averiaFotoLabelText; }
            set { SetValue(ref averiaFotoLabelText, value); }
        }
        public ImageSource AveriaFotoImageSource1_Bind
        {
            get { return averiaFotoImageSource1; }
            set { SetValue(ref averiaFotoImageSource1, value); }
        }
        public ImageSource AveriaFotoImageSource2_Bind
        {
            get { return averiaFotoImageSource2; }
            set { SetValue(ref averiaFotoImageSource2, value); }
        }
        public ImageSource AveriaFotoImageSource3_Bind
        {
            get { return averiaFotoImageSource3; }
            set { SetValue(ref averiaFotoImageSource3, value); }
        }
        public ImageSource AveriaFotoImageSource4_Bind
        {
            get { return averiaFotoImageSource4; }
            set { SetValue(ref averiaFotoImageSource4, value); }
        }
        #endregion
        #region Constructores
        /// <summary>
        /// Only a null array gets the placeholder; an empty but non-null array still takes the
        /// stream branch.
        /// </summary>
        public AveriasFotoViewModel()
        {
            AveriaFotoLabelText_Bind = "Pulse sobre las fotos para cambiarlas";
            if(App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto1 != null)
            {
                // The lambda reads the slot again each time the stream is opened, so it uses
                // whatever bytes are there at that moment.
                AveriaFotoImageSource1_Bind = ImageSource.FromStream(() => { return new MemoryStream(App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto1); });
            }
            else
            {
                AveriaFotoImageSource1_Bind = ImageSource.FromFile("foto.png");
            }
            if (App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto2 != null)
            {
                AveriaFotoImageSource2_Bind = ImageSource.FromStream(() => { return new MemoryStream(App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto2); });
            }
            else
            {
                AveriaFotoImageSource2_Bind = ImageSource.FromFile("foto.png");
            }
            if (App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto3 != null)
            {
                AveriaFotoImageSource3_Bind = ImageSource.FromStream(() => { return new MemoryStream(App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto3); });
            }
            else
            {
                AveriaFotoImageSource3_Bind = ImageSource.FromFile("foto.png");
            }
            if (App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto4 != null)
            {
                AveriaFotoImageSource4_Bind = ImageSource.FromStream(() => { return new MemoryStream(App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto4); });
            }
            else
            {
                AveriaFotoImageSource4_Bind = ImageSource.FromFile("foto.png");
            }
        }
        #endregion
        #region Comandos
        public ICommand SelectFotoCommand_Bind
        {
            // The command parameter is the slot number "1" to "4"; any other value changes
            // nothing.
            get { return new Command<string>((imageNumberToChange) => { SelectFotoMethod(imageNumberToChange); }); }
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Shows an action sheet, then deletes, picks from the gallery or takes a photo for one
        /// slot. The image and the bytes of a slot are always changed together, so the screen and
        /// the stored data stay in step.
        /// </summary>
        private async void SelectFotoMethod(string imageNumberToChange)
        {
            try
            {
                // The media plugin has to be initialized before the pick and take calls below are
                // used.
                await CrossMedia.Current.Initialize();
                // The result is the text of the button tapped; tapping outside or the cancel
                // button gives "Cancelar". No destructive button is shown, because that argument
                // is null.
                string source = await Application.Current.MainPage.DisplayActionSheet("Seleccione origen de la Fotografía", "Cancelar", null, new[] { "Galería", "Cámara", "Borrar" });
                // If the action sheet returns null, Equals throws and the outer catch logs the
                // error.
                if (source.Equals("Borrar"))
                {
                    // Deleting resets the displayed image to the placeholder and sets the stored
                    // bytes to null, which the constructor later reads as an empty slot. A slot
                    // number other than "1" to "4" leaves everything as it was.
                    switch (imageNumberToChange)
                    {
                        case "1":
                            AveriaFotoImageSource1_Bind = ImageSource.FromFile("foto.png");
                            App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto1 = null;
                            break;
                        case "2":
                            AveriaFotoImageSource2_Bind = ImageSource.FromFile("foto.png");
                            App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto2 = null;
                            break;
                        case "3":
                            AveriaFotoImageSource3_Bind = ImageSource.FromFile("foto.png");
                            App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto3 = null;
                            break;
                        case "4":
                            AveriaFotoImageSource4_Bind = ImageSource.FromFile("foto.png");
                            App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto4 = null;
                            break;
                    }
                    return;
                }
                if (source.Equals("Cancelar"))
                {
                    // Clears the previous selection so the check below cannot save it again.
                    this.file = null;
                    return;
                }
                // For a non-null string, == and Equals give the same result here.
                if (source == "Galería")
                {
                    var mediaOptions = new PickMediaOptions()
                    {
                        PhotoSize = PhotoSize.Small
                    };
                    // The picker may return null when the driver backs out. In that case file is
                    // null and the slot is left as it was.
                    this.file = await CrossMedia.Current.PickPhotoAsync(mediaOptions);
                }
                if (source.Equals("Cámara"))
                {
                    DateTime dt = DateTime.Now;
                    // The file name comes from the local time, e.g. 2024-03-05-09:07:02 for a
                    // photo taken then.
                    string fileName = dt.Year.ToString() + "-" + MyUtil.FormatToZero(dt.Month.ToString(), 2) + "-" + MyUtil.FormatToZero(dt.Day.ToString(), 2) + "-" + MyUtil.FormatToZero(dt.Hour.ToString(), 2) + ":" + MyUtil.FormatToZero(dt.Minute.ToString(), 2) + ":" + MyUtil.FormatToZero(dt.Second.ToString(), 2);
                    // A small size and quality 35 keep the byte array that ends up in the slot
                    // small, and SaveToAlbum false keeps the photo out of the device album.
                    var mediaOptions = new StoreCameraMediaOptions
                    {
                        Directory = "ObdaNia",
                        Name = fileName + ".jpg",
                        PhotoSize = PhotoSize.Small,
                        CompressionQuality = 35,
                        SaveToAlbum = false
                    };
                    // A null result from the camera leaves the slot unchanged, as with the
                    // gallery.
                    this.file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);
                }
                if (this.file != null)
                {
                    // The image shown opens its own stream on the file picked now (later picks
                    // replace this.file), separate from the one copied into the byte array below.
                    MediaFile selectedFile = this.file;
                    imageSelected = ImageSource.FromStream(() => { return selectedFile.GetStream(); });
                    // Without braces, the using covers the if below, so the stream is disposed
                    // after the copy. A null stream skips the update entirely.
                    using (Stream stream = file.GetStream())
                    if(stream != null)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            // The whole file is copied into memory so the slot keeps the bytes
                            // after the MediaFile is gone.
                            stream.CopyTo(memoryStream);

                            // For a slot number outside "1" to "4", the bytes are copied but
                            // thrown away, and no image changes.
                            switch (imageNumberToChange)
                            {
                                case "1":
                                    AveriaFotoImageSource1_Bind = imageSelected;
                                    // ToArray returns a separate array, so disposing memoryStream
                                    // when the using block ends does not affect the stored photo.
                                    App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto1 = memoryStream.ToArray();
                                    break;
                                case "2":
                                    AveriaFotoImageSource2_Bind = imageSelected;
                                    App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto2 = memoryStream.ToArray();
                                    break;
                                case "3":
                                    AveriaFotoImageSource3_Bind = imageSelected;
                                    App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto3 = memoryStream.ToArray();
                                    break;
                                case "4":
                                    AveriaFotoImageSource4_Bind = imageSelected;
                                    App.BRIDGE_AVERIAS.AveriaFoto.ConductorFoto4 = memoryStream.ToArray();
                                    break;
                            }
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // Reached when the action sheet result is null, a media call fails or the copy
                // throws. The error is logged with the class and method names and the exception
                // message, and the method then ends quietly.
                await MyUtil.SaveLogAsyncV2(MethodBase.GetCurrentMethod().DeclaringType.FullName + " -> " + MethodBase.GetCurrentMethod().Name + "\nExcepcion: " + exc.Message, "Error al seleccionar el origen de la fotografía", true);
            }
        }
        #endregion
    }
}
