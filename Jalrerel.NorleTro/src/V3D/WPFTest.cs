/*
 * Builds a terrain mesh and shows it as a grass-textured 3D scene over a sky background inside a
 * VideoWindow. The constructor computes the height grid and triangulates it. InitScene then sets
 * up the viewport, camera, light and model, and it must run before RenderScene, which only moves
 * the model according to window.FrameCount. Heights come from fixed sine and cosine sums, so every
 * instance builds the same terrain. GetSceneCount gives the pixel count per frame, which VideoTest
 * multiplies by the number of frames drawn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace Jalrerel.NorleTro.V3D
{
    public class WPFTest : IWPFTest
    {
        /// <summary>
        /// Grid size in points along each axis, giving 150 * 150 = 22,500 points; the row stride in
        /// CreateTopography relies on X and Z being equal.
        /// </summary>
        private const int X = 150;
        private const int Z = 150;
        Random r = new Random();
        
        /// <summary>
        /// Set by InitScene and moved by RenderScene.
        /// </summary>
        ModelVisual3D model = null;
        /// <summary>
        /// Filled in the constructor and wrapped into the model later by InitScene.
        /// </summary>
        MeshGeometry3D mesh = null;

        public WPFTest()
        {
            CreateTopography();
        }

        /// <summary>
        /// Appends three new positions, so i must equal Positions.Count before the call; the caller
        /// adds 3 per triangle, and no vertex is shared between triangles.
        /// </summary>
        private void AddTriangle(MeshGeometry3D mesh, int i, Point3D p0, Point3D p1, Point3D p2)
        {
            mesh.Positions.Add(p0);
            mesh.Positions.Add(p1);
            mesh.Positions.Add(p2);
            mesh.TriangleIndices.Add(i);
            mesh.TriangleIndices.Add(i + 1);
            mesh.TriangleIndices.Add(i + 2);

            // Texture coordinates are half the world X and Z, so the tiled grass image repeats
            // every 2 world units; a point at X = -15 maps to u = -7.5.
            mesh.TextureCoordinates.Add(new Point(
                ((double)p0.X) / 2,
                ((double)p0.Z) / 2
                ));
            mesh.TextureCoordinates.Add(new Point(
                ((double)p1.X) / 2,
                ((double)p1.Z) / 2
                ));
            mesh.TextureCoordinates.Add(new Point(
                ((double)p2.X) / 2,
                ((double)p2.Z) / 2
                ));
        }

        private Vector3D CalculateNormal(Point3D p0, Point3D p1, Point3D p2)
        {
            // Equal to the cross product of p0->p1 and p0->p2. It is unnormalized, its length is
            // twice the triangle's area, and its direction follows the winding order.
            Vector3D v0 = new Vector3D(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            Vector3D v1 = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            return Vector3D.CrossProduct(v0, v1);
        }
        
        private Model3DGroup CreateModelGroup(MeshGeometry3D mesh)
        {
            ImageSourceConverter imageConvert = new ImageSourceConverter();
            // Tiling with absolute viewport units repeats the image once per texture-coordinate
            // unit instead of stretching one copy over the whole mesh.
            TileBrush brush = new ImageBrush((ImageSource)new BitmapImage(new Uri("pack://application:,,,/NorleTro;component/V3D/Grass.jpg")));
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.TileMode = TileMode.Tile;
                     
            Material material = new DiffuseMaterial(brush);
                        
            GeometryModel3D model = new GeometryModel3D(mesh, material);

            Model3DGroup modelGroup = new Model3DGroup()
            {
                Children = { model }
            };
            
            return modelGroup;
        }

        private void CreateTopography()
        {
            mesh = new MeshGeometry3D();

            Point3D[] points = GetRandomTopographyPoints();

            int i = 0;
            // x steps through row offsets 0, 150, ..., 22,200, so rows 0 to 148 each pair with the
            // next row, and z pairs columns 0 to 148 with the next column.
            for (int x = 0; x <= (X - 2) * Z; x += Z)
            {
                for (int z = 0; z < Z - 1; z++)
                {
                    // A cell whose corner index is a = z + x becomes triangles (a, a+Z, a+1) and
                    // (a+1, a+Z, a+Z+1); the 149 * 149 cells give 44,402 triangles and 133,206
                    // positions.
                    AddTriangle(mesh, i, points[z + x], points[z + x + Z], points[z + x + 1]);
                    i += 3;
                    AddTriangle(mesh, i, points[z + x + 1], points[z + x + Z], points[z + x + Z + 1]);
                    i += 3;
                }
            }
        }

        private Point3D[] GetRandomTopographyPoints()
        {
            // Points are stored row by row with z outer, so point (x, z) sits at index z * X + x.
            Point3D[] points = new Point3D[X * Z];

            double y = 0;

            double a = 1.4;
            double b = 5;
            double c = 19;

            double dampeningConstant = .5;
            // prevD starts at its fixed point: 0.5 * .67 + 0.5 * .33 = 0.5, so the update below
            // keeps it at 0.5 and every height is halved.
            double prevD = dampeningConstant;

            int i = 0;
            for (int z = 0; z < Z; z++)
            {
                for (int x = 0; x < X; x++)
                {
                    // Maps grid indices 0..149 to coordinates -15 to 14.8 in steps of 0.2.
                    double dX = (double)x / 5 - 15;
                    double dZ = (double)z / 5 - 15;
                    
                    // Height profile along X from three sines; at dX = 0 it is 0.5, which the next
                    // step halves to 0.25.
                    y = .5 +
                        Math.Sin(a * dX * Math.PI / 9) / 3 +
                        Math.Sin(b * dX * Math.PI / 9) / 2 +
                        Math.Sin(c * dX * Math.PI / 9) / 2;

                    y *= prevD;

                    // The mean of the three cosines, squared, lies in 0..1, so y is scaled by a
                    // factor between 0.3 and 1.0; at dZ = 0 every cosine is 1 and y is unchanged.
                    y = .3 * y + .7 * y *
                        Math.Pow(
                        (
                        Math.Cos(a * dZ * Math.PI / 18) +
                        Math.Cos(b * dZ * Math.PI / 6) +
                        Math.Cos(c * dZ * Math.PI / 12)
                        ) / 3, 2);

                    points[i] = new Point3D(dX, y, dZ);
                    i++;

                    prevD = prevD * .67 + dampeningConstant * .33;
                }
            }

            return points;
        }

        public void RenderScene(VideoWindow window)
        {
            // Requires InitScene to have set model. Slides the terrain along +Z, toward the
            // camera, by 0.05 per frame and wraps every 240 frames; frame 250 gives 12.5 % 12 =
            // 0.5.
            model.Transform = new TranslateTransform3D(new Vector3D(0, 0, window.FrameCount * .05 % 12));
        }

        public void InitScene(VideoWindow window)
        {
            // The values named dpiX and dpiY hold device pixels per DIP, for example 1.25; 640 /
            // 1.25 = 512 DIPs, so the canvas spans 640 x 480 device pixels.
            Matrix m = PresentationSource.FromVisual((Visual)Plugin.Application.Window.ClientAreaControl).CompositionTarget.TransformToDevice;
            double dpiX = m.M11;
            double dpiY = m.M22;

            window.rootCanvas.Width = 640 / dpiX; // Width of resolution
            window.rootCanvas.Height = 480 / dpiY; // Height of resolution
            window.SizeToContent = SizeToContent.WidthAndHeight;

            // Viewport3D that fills the window.
            Viewport3D viewport = new Viewport3D()
            {
                ClipToBounds = false,
                Width = window.rootCanvas.Width,
                Height = window.rootCanvas.Height,
                IsHitTestVisible = false
            };
            viewport.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

            // The camera offers a view into our 3D scene.
            viewport.Camera = new PerspectiveCamera()
            {
                FarPlaneDistance = 200,
                NearPlaneDistance = 0.2,
                LookDirection = new Vector3D(0, 0, -10),
                UpDirection = new Vector3D(0, 1, 0),
                Position = new Point3D(0, 0.8, 12),
                FieldOfView = 75
            };

            // A single directional light, without which the model's diffuse material would not be
            // lit.
            viewport.Children.Add(new ModelVisual3D()
            {
                Content = new DirectionalLight()
                {
                    Color = Colors.LightYellow,
                    Direction = new Vector3D(-2, -3, -1)
                }
            });

            model = new ModelVisual3D();
            model.Content = CreateModelGroup(mesh);
            viewport.Children.Add(model);

            TileBrush brush = new ImageBrush((ImageSource)new BitmapImage(new Uri("pack://application:,,,/NorleTro;component/V3D/Sky.jpg")));
            brush.Stretch = Stretch.Fill;
            // Inserted at index 0, so the canvas's other children draw over the 3D view while the
            // sky background shows behind it.
            window.rootCanvas.Children.Insert(0, viewport);
            window.rootCanvas.Background = brush;

            window.myFrameCounterLabel.Foreground = Brushes.Yellow;
            window.myFrameRateLabel.Foreground = Brushes.Yellow;
            window.myStopwatchLabel.Foreground = Brushes.Yellow;
            window.mylabel1.Foreground = Brushes.Yellow;
            window.mylabel2.Foreground = Brushes.Yellow;
            window.mylabel3.Foreground = Brushes.Yellow;
        }

        public double GetSceneCount()
        {
            // Pixels per frame, 307,200.
            return (double)(640 * 480);
        }
    }
}
