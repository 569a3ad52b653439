/*
 * Renders text as a QR Code, Data Matrix or any ZXing barcode format named by a string, saves the
 * image as a JPEG in a Zenvevio folder under the temp path and returns that file's full path.
 * Every public method funnels into GeraBarCode, which builds the encoding options, writes the
 * bitmap, picks an unused file name and then, if asked, sweeps older images from the same folder.
 * Failures come back as an empty string instead of an exception.
 */
using System;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;

namespace CRUFL_Zenvevio
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach these methods only through IZenvevioUfl,
    /// whose fixed GUID must stay stable for registered callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("5A01E616-EE3A-444C-99B5-DE99D11CE945")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ZenvevioUfl : IZenvevioUfl
    {
        /// <summary>
        /// Names use the current tick count, and the method calls itself until the clock yields a
        /// name not yet on disk.
        /// </summary>
        private string GeraFileName(string path)
        {
            var file = Path.Combine(path, "barcode" + DateTime.Now.Ticks.ToString() + ".jpeg");
            if (File.Exists(file))
                file = GeraFileName(path);
            return file;
        }

        /// <summary>
        /// Removes images created more than 30 minutes ago: at 10:00 a file from 9:29 is deleted
        /// and one from 9:31 is kept. Any error ends the sweep silently, leaving the remaining
        /// files for a later call.
        /// </summary>
        private void DeleteOldTemp()
        {
            try
            {
                // GetTempPath ends with a separator, so plain concatenation yields the subfolder
                // path.
                string PathTemp = Path.GetTempPath() + "Zenvevio";
                if (Directory.Exists(PathTemp))
                {
                    var Files = Directory.GetFiles(PathTemp, "barcode*.jpeg");
                    foreach (var item in Files)
                    {
                        var dataFile = File.GetCreationTime(item);
                        if (dataFile < DateTime.Now.AddMinutes(-30))
                        {
                            File.Delete(item);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        public string GerarQrCode(string Value)
        {
            // Fixed defaults are 250x250 pixels with cleanup on, the same as GerarDataMatrix.
            return GeraBarCode(BarcodeFormat.QR_CODE, Value, true, 250, 250);
        }

        public string GerarQrCodeELimparTemp(string Value, bool DeleteTemp)
        {
            return GeraBarCode(BarcodeFormat.QR_CODE, Value, DeleteTemp, 250, 250);
        }

        public string GerarQrCodeFormatoELimparTemp(string Value, bool DeleteTemp, int width, int height)
        {
            return GeraBarCode(BarcodeFormat.QR_CODE, Value, DeleteTemp, width, height);
        }

        public string GerarDataMatrix(string Value)
        {
            return GeraBarCode(BarcodeFormat.DATA_MATRIX, Value, true, 250, 250);
        }

        public string GerarDataMatrixELimparTemp(string Value, bool DeleteTemp)
        {
            return GeraBarCode(BarcodeFormat.DATA_MATRIX, Value, DeleteTemp, 250, 250);
        }

        public string GerarDataMatrixFormatoELimparTemp(string Value, bool DeleteTemp, int width, int height)
        {
            return GeraBarCode(BarcodeFormat.DATA_MATRIX, Value, DeleteTemp, width, height);
        }

        public string GerarBarCodeGenerico(string format, string Value, bool DeleteTemp, int width, int height)
        {
            try
            {
                // The string must match a BarcodeFormat member name such as QR_CODE; a null or
                // unknown name throws and the caller gets an empty string.
                var formatBarCode = (ZXing.BarcodeFormat)Enum.Parse(typeof(ZXing.BarcodeFormat), format);
                return GeraBarCode(formatBarCode, Value, DeleteTemp, width, height);
            }
            catch
            {
                return "";
            }
        }

        private string GeraBarCode(ZXing.BarcodeFormat format, string Value, bool DeleteTemp, int width, int height)
        {
            var retorno = "";
            try
            {
                // The QR options type carries the generic Width and Height for every format.
                // DisableECI keeps an ECI marker out of QR output while UTF-8 is still used for
                // the text.
                var options = new ZXing.QrCode.QrCodeEncodingOptions
                {
                    DisableECI = true,
                    CharacterSet = "UTF-8",
                    Width = width,
                    Height = height
                };

                var barcodeWriter = new BarcodeWriter
                {
                    Options = options,
                    Format = format
                };

                // The writer's bitmap is copied into a new Bitmap before saving, and both are
                // disposed; Value is trimmed first, so a null Value throws here and the call
                // returns an empty string.
                using (var barcodeBitmap = barcodeWriter.Write(Value.Trim()))
                using (var bitmap = new Bitmap(barcodeBitmap))
                {
                    var PathTemp = Path.GetTempPath() + "Zenvevio";
                    if (!Directory.Exists(PathTemp))
                        Directory.CreateDirectory(PathTemp);

                    // The name is chosen only after the folder is known to exist.
                    string file = GeraFileName(PathTemp);
                    bitmap.Save(file, ImageFormat.Jpeg);

                    retorno = file;
                }
            }
            catch
            {
                retorno = "";
            }
            // Cleanup runs even when generation failed, and after the new file is saved; that file
            // is fresh, so this sweep leaves it in place.
            if (DeleteTemp)
                DeleteOldTemp();
            return retorno;
        }
    }

    [ComVisible(true)]
    [Guid("1F6FB273-EF72-419E-92FB-F6361EB85A1D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IZenvevioUfl
    {
        // Returns the file path of a 250x250 image
        string GerarQrCode(string Value);

        // Returns the file path of a 250x250 image
        string GerarQrCodeELimparTemp(string Value, bool DeleteTemp);

        // Returns the file path of an image with the specified height and width
        string GerarQrCodeFormatoELimparTemp(string Value, bool DeleteTemp, int width, int height);


        // Returns the file path of a 250x250 image
        string GerarDataMatrix(string Value);

        // Returns the file path of a 250x250 image
        string GerarDataMatrixELimparTemp(string Value, bool DeleteTemp);

        // Returns the file path of an image with the specified height and width
        string GerarDataMatrixFormatoELimparTemp(string Value, bool DeleteTemp, int width, int height);

        /// <summary>
        /// Returns an empty string when the format name cannot be parsed or the image cannot be
        /// generated or saved.
        /// </summary>
        string GerarBarCodeGenerico(string format, string Value, bool DeleteTemp, int width, int height);
    }
}
