using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace XamlView
{
    /// <summary>
    /// Line segments drawn 1 pixel thick on the screen, whatever their distance from the camera.
    /// Points holds the segments, two points each. While the visual is in a viewport, its mesh is
    /// rebuilt before a frame is drawn whenever the points or the matrix to the viewport have
    /// changed: each segment becomes a thin quad, widened across the segment on the screen and
    /// taken back with the inverse matrix.
    /// </summary>
    class ScreenSpaceLines3D : ModelVisual3D
    {
        /// <summary>
        /// Width of a line on the screen, in pixels.
        /// </summary>
        private const double LINE_THICKNESS = 1.0;

        private Point3DCollection m_points;
        private GeometryModel3D   m_model;
        private Matrix3D          m_lastToViewport;
        private bool              m_bPointsChanged;
        private bool              m_bInViewport;

        public ScreenSpaceLines3D()
        {
            m_points = new Point3DCollection();
            m_points.Changed += new EventHandler(OnPointsChanged);
            m_bPointsChanged = true;
            m_bInViewport = false;

            // Emissive white shows on the black background without any light, and the back
            // material makes the quads visible from both sides.
            Material material = new EmissiveMaterial(Brushes.White);
            m_model = new GeometryModel3D(new MeshGeometry3D(), material);
            m_model.BackMaterial = material;
            Content = m_model;
        }

        /// <summary>
        /// Line segments, two points each.
        /// </summary>
        public Point3DCollection Points
        {
            get { return m_points; }
        }

        /// <summary>
        /// Replaces Points with the edges of the triangles of every mesh in model and, when
        /// viewport is not null, of the viewport's other model visuals. Each Transform is applied
        /// down the tree.
        /// </summary>
        public void MakeWireframe(Viewport3D viewport, Model3D model)
        {
            m_points.Clear();
            AddModelEdges(model, Matrix3D.Identity);
            if (viewport != null)
            {
                foreach (Visual3D child in viewport.Children)
                {
                    AddVisualEdges(child as ModelVisual3D, Matrix3D.Identity);
                }
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Follow the frames only while in a viewport.
            bool bInViewport = VisualTreeHelper.GetParent(this) != null;
            if (bInViewport && !m_bInViewport)
            {
                CompositionTarget.Rendering += new EventHandler(OnRendering);
                m_bPointsChanged = true;
            }
            else if (!bInViewport && m_bInViewport)
            {
                CompositionTarget.Rendering -= new EventHandler(OnRendering);
            }
            m_bInViewport = bInViewport;
        }

        private void OnPointsChanged(object sender, EventArgs args)
        {
            m_bPointsChanged = true;
        }

        private void OnRendering(object sender, EventArgs args)
        {
            Matrix3D toViewport = GetLocalToViewportTransform();
            if (m_bPointsChanged || toViewport != m_lastToViewport)
            {
                m_bPointsChanged = false;
                m_lastToViewport = toViewport;
                RebuildMesh(toViewport);
            }
        }

        /// <summary>
        /// The transforms of this visual and its parents, then the world-to-viewport matrix of the
        /// Viewport3DVisual above them. All zeros when there is none.
        /// </summary>
        private Matrix3D GetLocalToViewportTransform()
        {
            Matrix3D matrix = Matrix3D.Identity;
            DependencyObject visual = this;
            while (visual is Visual3D)
            {
                Transform3D transform = ((Visual3D)visual).Transform;
                if (transform != null)
                {
                    matrix.Append(transform.Value);
                }
                visual = VisualTreeHelper.GetParent(visual);
            }

            bool bSuccess;
            matrix.Append(MathUtils.TryWorldToViewportTransform(visual as Viewport3DVisual, out bSuccess));
            return matrix;
        }

        private void RebuildMesh(Matrix3D toViewport)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            Matrix3D fromViewport = toViewport;
            if (fromViewport.HasInverse)
            {
                fromViewport.Invert();
                Point3DCollection positions = new Point3DCollection(m_points.Count * 2);
                Int32Collection indices = new Int32Collection(m_points.Count * 3);
                for (int i = 0; i + 1 < m_points.Count; i += 2)
                {
                    Point3D start = toViewport.Transform(m_points[i]);
                    Point3D end = toViewport.Transform(m_points[i + 1]);

                    // Half the thickness, perpendicular to the segment on the screen.
                    Vector across = new Vector(start.Y - end.Y, end.X - start.X);
                    if (!(across.Length > 0))
                    {
                        continue;
                    }
                    across *= LINE_THICKNESS / 2.0 / across.Length;

                    int nFirst = positions.Count;
                    positions.Add(fromViewport.Transform(new Point3D(start.X + across.X, start.Y + across.Y, start.Z)));
                    positions.Add(fromViewport.Transform(new Point3D(start.X - across.X, start.Y - across.Y, start.Z)));
                    positions.Add(fromViewport.Transform(new Point3D(end.X + across.X, end.Y + across.Y, end.Z)));
                    positions.Add(fromViewport.Transform(new Point3D(end.X - across.X, end.Y - across.Y, end.Z)));
                    indices.Add(nFirst);
                    indices.Add(nFirst + 2);
                    indices.Add(nFirst + 1);
                    indices.Add(nFirst + 1);
                    indices.Add(nFirst + 2);
                    indices.Add(nFirst + 3);
                }
                mesh.Positions = positions;
                mesh.TriangleIndices = indices;
            }
            m_model.Geometry = mesh;
        }

        /// <summary>
        /// A model visual's Content and Children, under its own Transform. This visual itself is
        /// left out.
        /// </summary>
        private void AddVisualEdges(ModelVisual3D visual, Matrix3D parentMatrix)
        {
            if (visual == null || visual == this)
            {
                return;
            }
            Matrix3D matrix = GetTransformMatrix(visual.Transform);
            matrix.Append(parentMatrix);

            AddModelEdges(visual.Content, matrix);
            foreach (Visual3D child in visual.Children)
            {
                AddVisualEdges(child as ModelVisual3D, matrix);
            }
        }

        private void AddModelEdges(Model3D model, Matrix3D parentMatrix)
        {
            if (model == null)
            {
                return;
            }
            Matrix3D matrix = GetTransformMatrix(model.Transform);
            matrix.Append(parentMatrix);

            if (model is Model3DGroup)
            {
                foreach (Model3D child in ((Model3DGroup)model).Children)
                {
                    AddModelEdges(child, matrix);
                }
            }
            else if (model is GeometryModel3D && ((GeometryModel3D)model).Geometry is MeshGeometry3D)
            {
                AddMeshEdges((MeshGeometry3D)((GeometryModel3D)model).Geometry, matrix);
            }
        }

        /// <summary>
        /// Three edges for each triangle. A mesh without TriangleIndices takes its positions three
        /// by three; a triangle with an index past the positions is skipped, as WPF skips it.
        /// </summary>
        private void AddMeshEdges(MeshGeometry3D mesh, Matrix3D matrix)
        {
            Point3DCollection positions = mesh.Positions;
            Int32Collection indices = mesh.TriangleIndices;
            if (positions == null)
            {
                return;
            }

            bool bIndexed = (indices != null && indices.Count > 0);
            int nCount = bIndexed ? indices.Count : positions.Count;
            for (int i = 0; i + 2 < nCount; i += 3)
            {
                int a = bIndexed ? indices[i] : i;
                int b = bIndexed ? indices[i + 1] : i + 1;
                int c = bIndexed ? indices[i + 2] : i + 2;
                if (a < 0 || b < 0 || c < 0 || a >= positions.Count || b >= positions.Count || c >= positions.Count)
                {
                    continue;
                }

                Point3D pointA = matrix.Transform(positions[a]);
                Point3D pointB = matrix.Transform(positions[b]);
                Point3D pointC = matrix.Transform(positions[c]);
                m_points.Add(pointA);
                m_points.Add(pointB);
                m_points.Add(pointB);
                m_points.Add(pointC);
                m_points.Add(pointC);
                m_points.Add(pointA);
            }
        }

        private static Matrix3D GetTransformMatrix(Transform3D transform)
        {
            return (transform == null) ? Matrix3D.Identity : transform.Value;
        }
    }
}
