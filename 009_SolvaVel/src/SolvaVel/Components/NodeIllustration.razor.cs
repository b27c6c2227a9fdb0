/*
 * Shows and edits the picture attached to an LcNode, which is either a raster image held as a data
 * URL or an SVG element. The field data holds the raster data URL and takes precedence in
 * rendering; the node's SVG is drawn only when data is empty and HasLocalImage is true. On
 * initialization, stored images of more than 1,000,000 base64 characters are shrunk to fit
 * 1024×1024. ChooseImage lets the user pick a file and stores it on the node, either as parsed SVG
 * or as a rescaled JPEG. DeleteImage clears both forms and re-renders. SkiaSharp does all
 * decoding, resizing and encoding.
 */
using LcInterfaces;
using SolvaVel.Resources.ResourceFiles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SkiaSharp;
using System.Text;
using System.Xml;

namespace LcComponents
{
    public class NodeIllustration : ComponentBase
    {
        [Inject] IFileService? fileService { get; set; }
        [Inject] IFileDialogService? fileDialogService { get; set; }
        [Parameter] public LcModel.LcNode Node { get; set; }

        /// <summary>
        /// Raster data URL that is rendered; it is synced from Node.ImageData when the component
        /// initializes and when a file is chosen.
        /// </summary>
        private string Svg;

        string data = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddComponentParameter(1, "Class", "d-flex justify-center ma-0 pa-0");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                if (!string.IsNullOrEmpty(data))
                {
                    content.OpenElement(3, "img");
                    content.AddAttribute(4, "width", "100%");
                    content.AddAttribute(5, "style", "object-fit:cover;");
                    content.AddAttribute(6, "src", data);
                    content.CloseElement();
                }
                else if (Node.HasLocalImage)
                {
                    content.OpenElement(7, "img");
                    content.AddAttribute(8, "width", "100%");
                    // The SVG element's XML is UTF-8 encoded and embedded as a base64 data URL, so
                    // the browser renders it as an image.
                    content.AddAttribute(9, "src", "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(Node.Svg.OuterXml)));
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        public async Task DeleteImage()
        {
            Node.ImageData = null;
            Node.Svg = null;
            data = null;
            await InvokeAsync(StateHasChanged);
        }


        public async Task ChooseImage()
        {
            var result = await fileDialogService.PickFileAsync(
                "Please select an image file",
                new List<FileDialogFilter>
                {
                    new FileDialogFilter
                    {
                        DisplayName = "Images",
                        Extensions = new[]{ ".png", ".jpg", ".jfif",".gif",".svg" }
                    }
                });

            // A cancelled dialog or an empty path leaves the node and the display unchanged.
            if (result.Success && !string.IsNullOrEmpty(result.FilePath))
            {
                var filename = result.FilePath;
                if ((fileService.GetExtension(filename).ToLower() == ".svg"))
                {
                    // Clearing the raster data first lets the SVG branch of the render run,
                    // because data takes precedence.
                    Node.ImageData = null;
                    data = "";
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        var content = await fileService.ReadAllTextAsync(filename);
                        doc.LoadXml(content);
                        // If reading or parsing throws, the catch below discards the exception,
                        // Node.Svg keeps its previous value and the raster data stays cleared.
                        Node.Svg = doc.DocumentElement;
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Every non-SVG pick is re-encoded as JPEG at quality 90 and scaled to fit
                    // 1024×1024, whatever its original format.
                    var base64 = await RescaleAndConvertToBase64Async(filename);
                    Node.ImageData = SolvaVel.Services.ReportImages.DataUrl(filename, Convert.FromBase64String(base64));
                    data = Node.ImageData;

                }
                StateHasChanged();
            }
        }

        protected override Task OnInitializedAsync()
        {
            if (Node.HasLocalImage)
            {
                if (!string.IsNullOrEmpty(Node.ImageBase64Data))
                {
                    // Only content longer than 1,000,000 base64 characters is rescaled.
                    // Bitmapheader is passed as the MIME type, and a null result keeps the
                    // existing ImageData.
                    if (Node.ImageBase64Data.Length > 1000000)
                    {
                        var newData = RescaleAndConvertBase64ContentToBase64(Node.Bitmapheader, Node.ImageBase64Data, 1024, 1024);
                        if (newData != null)
                        {
                            Node.ImageData = newData;
                        }
                    }
                    data = Node.ImageData;
                }
            }
            return base.OnInitializedAsync();
        }




        /// <summary>
        /// Fits the image into maxWidth×maxHeight while keeping its aspect ratio, and returns bare
        /// base64 JPEG bytes with no data-URL prefix. Smaller images are scaled up too: 512×256
        /// gives min(2, 4) = 2, so 1024×512.
        /// </summary>
        public async Task<string> RescaleAndConvertToBase64Async(string imagePath, int maxWidth = 1024, int maxHeight = 1024)
        {

            using (var stream = await fileService.OpenReadAsync(imagePath))
            {
                // Decode the image using SkiaSharp
                using var originalImage = SKBitmap.Decode(stream);

                // Calculate new dimensions while maintaining aspect ratio
                float scale = Math.Min((float)maxWidth / originalImage.Width, (float)maxHeight / originalImage.Height);
                int newWidth = (int)(originalImage.Width * scale);
                int newHeight = (int)(originalImage.Height * scale);

                // Create a resized image
                using var resizedImage = originalImage.Resize(new SKImageInfo(newWidth, newHeight), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));

                if (resizedImage == null) return null;

                // Convert resized image to Base64
                using var image = SKImage.FromBitmap(resizedImage);
                using var encodedStream = new MemoryStream();
                image.Encode(SKEncodedImageFormat.Jpeg, 90).SaveTo(encodedStream);

                return Convert.ToBase64String(encodedStream.ToArray());
            }


        }


        /// <summary>
        /// Returns a full data URL. Invalid base64 gives null, undecodable bytes throw, and an
        /// image already within bounds is returned unchanged, wrapped with the given MIME type.
        /// </summary>
        public static string RescaleAndConvertBase64ContentToBase64(
            string mimeType, string base64Content, int maxWidth = 1024, int maxHeight = 1024)
        {
            byte[] imageData;
            try
            {
                // Convert Base64 content to byte array
                imageData = Convert.FromBase64String(base64Content.Trim());
            }
            catch (FormatException ex)
            {
                // Handle cases where Base64 string is invalid
                return null;
            }

            using (var inputStream = new MemoryStream(imageData))
            {
                // Load the image directly from the byte array
                using var originalImage = SKBitmap.Decode(inputStream);

                if (originalImage == null)
                    throw new InvalidOperationException("Failed to decode the image.");

                // Compute the new dimensions while maintaining aspect ratio
                if (originalImage.Width <= maxWidth && originalImage.Height <= maxHeight)
                    return "data:" + mimeType + ";base64," + base64Content;

                float scale = Math.Min((float)maxWidth / originalImage.Width, (float)maxHeight / originalImage.Height);
                int newWidth = (int)(originalImage.Width * scale);
                int newHeight = (int)(originalImage.Height * scale);

                // Resize the image
                using var resizedImage = originalImage.Resize(new SKImageInfo(newWidth, newHeight), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));

                if (resizedImage == null) return null;

                SKEncodedImageFormat format = DetermineFormat(mimeType);

                // Convert the resized image to Base64
                using var image = SKImage.FromBitmap(resizedImage);
                using var encodedStream = new MemoryStream();
                // Quality 100 applies to JPEG. If Encode returns null, the stream stays empty and
                // the result is a data URL whose base64 part is empty.
                var t = image.Encode(format, 100);

                if (t != null)
                {
                    t.SaveTo(encodedStream);
                }

                var base64 = Convert.ToBase64String(encodedStream.ToArray());
                return "data:" + mimeType + ";base64," + base64;
            }
        }
        /// <summary>
        /// Matches by case-insensitive substring: "image/jpeg" and "image/jpg" give Jpeg,
        /// "image/png" gives Png, and any other type, such as "image/gif", also falls back to Png.
        /// </summary>
        private static SKEncodedImageFormat DetermineFormat(string mimeType)
        {
            // Map MIME type to SkiaSharp encoded format
            if (mimeType.ToLower().Contains("jpeg")) return SKEncodedImageFormat.Jpeg;
            if (mimeType.ToLower().Contains("jpg")) return SKEncodedImageFormat.Jpeg;
            if (mimeType.ToLower().Contains("png")) return SKEncodedImageFormat.Png;
            return SKEncodedImageFormat.Png; // Default to PNG for unsupported types
        }

    }




}
