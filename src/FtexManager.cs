/*
 * Turns .ftex textures into images shown in WPF Image controls. FtexManager keeps FtexFile objects
 * in a sorted dictionary by string key. When an FtexFile is built, it runs FtexTool.exe to unpack
 * its .ftex into a .dds in the app's temp folder. It then re-encodes that file to DXT5 with
 * texconv.exe and loads it into a MagickImage. Callers chain the edit methods, each of which
 * changes that image and returns the same object, and finish with DrawImage to push the result
 * into the control.
 */
using ImageMagick;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Kit_Studio_2021
{
    public class FtexManager
    {
        public SortedDictionary<string, FtexFile> FtexFiles = new SortedDictionary<string, FtexFile>();

        public FtexManager()
        {
            FtexFiles.Clear();
        }

        public void AddFtexFile(string key, string fileName, Image imgCtrl, string pathRoot)
        {
            // Replaces any entry already under the key. Building the FtexFile converts and loads
            // the texture at once.
            FtexFiles[key] = new FtexFile(fileName, imgCtrl, pathRoot);
        }
        public void AddFtexFile(string key, FtexFile ftexFile)
        {
            FtexFiles[key] = ftexFile;
        }

        /// <summary>
        /// Reading a missing key gives null instead of throwing. Writing only replaces an existing
        /// entry with a non-null value and ignores new keys or null, so new entries must go through
        /// AddFtexFile.
        /// </summary>
        public FtexFile this[string key]
        {
            get
            {
                if (FtexFiles.ContainsKey(key))
                {
                    return FtexFiles[key];
                }
                return null;
            }
            set 
            { 
                if (FtexFiles.ContainsKey(key) && value != null)
                {
                    FtexFiles[key] = value;
                }
            }
        }
    }

    public class FtexFile
    {
        public string FileName { get; set; }
        /// <summary>
        /// Holds the last angle passed to RotateImage, not a running total. Rotating by 30 and then
        /// by 45 leaves the image turned 75 degrees but this field at 45.
        /// </summary>
        double currentRotAngle = 0;
        public double CurrentRotAngle { get { return currentRotAngle; } }
        public string PathRoot { get; set; }
        /// <summary>
        /// Stays as this empty image if the .ftex file is not found, so the edit methods and
        /// DrawImage then work on an empty image.
        /// </summary>
        MagickImage Image = new MagickImage();
        Image ImgCtrl = new Image();

        public FtexFile(string fileName, Image imgCtrl, string pathRoot)
        {
            FileName = fileName;
            ImgCtrl = imgCtrl;
            PathRoot = pathRoot;

            LoadFtex();
         }

        ~FtexFile()
        {
            this.Image.Dispose();
        }

        public void LoadFtex()
        {
            // The extension check ignores case, so "kit.FTEX" is kept as is and "kit" becomes
            // "kit.ftex".
            if (Path.GetExtension(FileName).ToLower() != ".ftex")
            {
                FileName += ".ftex";
            }
            string ftexPath = Path.GetFullPath(Path.Combine(Properties.Settings.Default.globalRoot, PathRoot, FileName));
            string outfile = FileName.Replace(".ftex", ".dds");

            if (File.Exists(ftexPath))
            {
                string appRoot = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string path = Path.Combine(appRoot, "temp");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // The .dds keeps the texture's name, so a texture already converted is found in
                // temp and FtexTool is not run again until DeleteTempDdsFiles clears the folder.
                if (!File.Exists(Path.Combine(path, outfile)))
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WorkingDirectory = appRoot + "\\dll";
                    startInfo.FileName = appRoot + "\\dll\\FtexTool.exe";
                    startInfo.UseShellExecute = false;
                    // The -o option sends output into the temp folder. Both paths are quoted so
                    // spaces in them survive.
                    startInfo.Arguments = "-o \"" + appRoot + "\\temp\" " + "\"" + ftexPath + "\"";
                    startInfo.CreateNoWindow = true;
                    try
                    {
                        using (Process process = Process.Start(startInfo))
                        {
                            // Waiting makes sure the .dds exists before the check below. If the
                            // tool fails to start, a message is shown and the method carries on.
                            process.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Could not start FtexTool.exe \n\n" + ex.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                }
                if (File.Exists(Path.Combine(path, outfile)))
                {
                    // The checked file itself, under appRoot, whatever the current directory is.
                    string ddsFile = Path.Combine(path, outfile);
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WorkingDirectory = appRoot + "\\dll";
                    startInfo.FileName = appRoot + "\\dll\\texconv.exe";
                    startInfo.UseShellExecute = false;
                    // The -y option lets texconv overwrite the .dds, because its output folder is
                    // the same temp folder. This leaves a DXT5 copy under the same name.
                    startInfo.Arguments = "-y -f DXT5 -o \"" + appRoot + "\\temp\" " + "\"" + ddsFile + "\"";
                    startInfo.CreateNoWindow = true;
                    try
                    {
                        using (Process process = Process.Start(startInfo))
                        {
                            process.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Could not convert .dds to DXT5 format using texconv.exe \n\n" + ex.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    }
                    // The .dds is loaded even when texconv could not run, in which case the
                    // unconverted file is read.
                    this.Image = new MagickImage(ddsFile);
                }
            }
        }

        public FtexFile DeactivateAlpha()
        {
            Image.Alpha(AlphaOption.Deactivate);
            return this;
        }

        public FtexFile CropImage(int cropWidth, int cropHeight)
        {
            // Keeps the top-left region of cropWidth by cropHeight pixels. The ints are cast to
            // uint for MagickGeometry.
            Image.Crop(new MagickGeometry(0, 0, (uint)cropWidth, (uint)cropHeight));
            return this;
        }

        public FtexFile FlipImage()
        {
            // Flip mirrors the image top to bottom and Flop mirrors it left to right, so together
            // they turn it 180 degrees.
            Image.Flip();
            Image.Flop();
            return this;
        }


        public FtexFile RotateImage(double angle = 0)
        {
            // An angle of zero does nothing and leaves CurrentRotAngle as it was.
            if (angle != 0)
            {
                Image.Rotate(angle);
                currentRotAngle = angle;
            }
            return this;
        }

        public FtexFile BendImage(double arcAngle = 0)
        {
            if (arcAngle != 0)
            {
                // Each call with a non-zero angle makes the control 50 units taller.
                ImgCtrl.Height += 50;
                // The transparent matte colour and virtual pixels make the area outside the arc
                // transparent instead of filled.
                Image.MatteColor = MagickColors.Transparent;
                Image.VirtualPixelMethod = VirtualPixelMethod.Transparent;
                Image.Distort(DistortMethod.Arc, arcAngle);
            }
            return this;
        }

        public FtexFile BlurImage()
        {
            // A radius of 0 lets ImageMagick choose the radius from the sigma of 1.5.
            Image.Blur(0, 1.5);
            return this;
        }

        public void DrawImage(bool stretchImage = false)
        {
            // Shows the image as it is now. Edits made after this call stay hidden until DrawImage
            // runs again.
            ImgCtrl.Source = Image.ToBitmapSource();

            // None shows the image at its pixel size, while Uniform scales it to the control and
            // keeps its aspect ratio.
            if (!stretchImage)
            {
                ImgCtrl.Stretch = System.Windows.Media.Stretch.None;
            }
            else
            {
                ImgCtrl.Stretch = System.Windows.Media.Stretch.Uniform;
            }
        }
    }
}
