using System;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;

namespace XamlView
{
	/// <summary>
	/// Each drag step is recomputed from the snapshot taken at Begin and the mouse-down point, not
	/// incrementally, so error does not accumulate and Cancel can restore it. Init must run before
	/// any Begin or Cancel, since those dereference the camera.
	/// </summary>
	class CameraManip
	{
		private const double DefaultOrbitSensitivity = 0.5;
		private const double DefaultZoomSensitivity = 0.3;

		//procedures and variables for manipulating camera (pan, zoom, orbit)
		private ProjectionCamera m_manipulatedCamera;
		private System.Windows.Point m_downMouse;
		private Point3D m_downPosition;
		private Vector3D m_downUpDirection;
		private Vector3D m_downLookDirection;
		private double m_downOrthoWidth;
		private double m_orbitSensitivity;
		private double m_zoomSensitivity;



		//constructor
		public CameraManip()
		{
			m_manipulatedCamera = null;
			m_orbitSensitivity = DefaultOrbitSensitivity;
			m_zoomSensitivity = DefaultZoomSensitivity;
		}


		public void Clear()
		{
			m_manipulatedCamera = null;
			m_orbitSensitivity = DefaultOrbitSensitivity;
			m_zoomSensitivity = DefaultZoomSensitivity;
		}


        public void Init(System.Windows.Media.Media3D.ProjectionCamera manipulatedCamera)
        {
            // Clear resets sensitivities to their defaults, so values set before Init are lost.
            Clear();
            m_manipulatedCamera = manipulatedCamera;
            m_downPosition = manipulatedCamera.Position;
            m_downUpDirection = manipulatedCamera.UpDirection;
            m_downLookDirection = manipulatedCamera.LookDirection;
            if (m_manipulatedCamera is OrthographicCamera)
            {
                m_downOrthoWidth = (manipulatedCamera as OrthographicCamera).Width;
            }
        }


        /// <summary>
        /// Maps view pixels to [-1, 1], with x right and y up. Example: in an 800×600 view, (200,
        /// 150) maps to (-0.5, 0.5). A zero width or height gives infinities.
        /// </summary>
        private Vector3D ProjectToRelative2D(double viewWidth, double viewHeight, System.Windows.Point point)
        {
            //project viewport 2d coordinates onto -1,1 x,y space
            double x = point.X / (viewWidth / 2.0);
            double y = point.Y / (viewHeight / 2.0);
            x -= 1.0;
            y = 1.0 - y;

            return new Vector3D(x, y, 0.0f);
        }


        /// <summary>
        /// Rotation axis lies in the view plane, perpendicular to the drag. Angle is drag length
        /// times sensitivity times 2π, so at 0.5 a drag across the full view width (delta 2.0)
        /// gives one full turn. Quaternion takes degrees, hence the conversion at the end.
        /// </summary>
        private Quaternion CalculateRotation(double viewWidth, double viewHeight, System.Windows.Point mouseCurrPt, System.Windows.Point mouseDownPt)
        {
            //project mouse 2d point onto 3d space
            Vector3D proj3dCurrPt = ProjectToRelative2D(viewWidth, viewHeight, mouseCurrPt);
            Vector3D proj3dDownPt = ProjectToRelative2D(viewWidth, viewHeight, mouseDownPt);
            Vector3D delta3dPt = proj3dCurrPt - proj3dDownPt;
            double lenDelta3dPt = delta3dPt.Length;

            //ditch small offsets
            if (lenDelta3dPt < 0.000001)
            {
                return Quaternion.Identity;
            }

            //get rotation in world space
            //axis is perp to 2 points
            Vector3D axis = new Vector3D(-delta3dPt.Y, delta3dPt.X, 0);
            axis.Normalize();
            double angle = lenDelta3dPt * m_orbitSensitivity * 2.0 * Math.PI;


            //if ctrl hit in window, then rotate z axis
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                //axis is positive z
                axis = new Vector3D(0, 0, 1);
                // Rightward drag turns positively and upward drag negatively. At 0.5, a full-width
                // horizontal drag (delta 2.0) gives π, half a turn.
                angle = (delta3dPt.X * m_orbitSensitivity * Math.PI) + (delta3dPt.Y * -m_orbitSensitivity * Math.PI);
            }

            //if shift is hit in window, seems sensible to use a z-axis rotation whose angle
            //is the difference between the bearing to the initial point and terminating point
            if ((Keyboard.IsKeyDown(Key.LeftShift)) || (Keyboard.IsKeyDown(Key.RightShift)))
            {
                // Shift is checked after Ctrl, so Shift wins when both are held. Each Atan2 result
                // lies in (-π, π], so the difference ranges over (-2π, 2π).
                double angleA = Math.Atan2(proj3dDownPt.Y, proj3dDownPt.X);
                double angleB = Math.Atan2(proj3dCurrPt.Y, proj3dCurrPt.X);

                //axis is inverted z
                axis = new Vector3D(0, 0, -1);
                angle = angleB - angleA;
            }

            return new Quaternion(axis, angle * 180.0 / Math.PI);
        }


        /// <summary>
        /// Calculate base rotation for 3d cursor based on the up and look direction.
        /// </summary>
        private Matrix3D GetInvBaseRotation()
        {
            Vector3D tempUp = m_downUpDirection;
            Vector3D tempNormal = m_downLookDirection;

            tempUp.Normalize();
            tempNormal.Normalize();

            Vector3D tempLeft = System.Windows.Media.Media3D.Vector3D.CrossProduct(tempNormal, tempUp);
            tempLeft.Normalize();
            tempUp = System.Windows.Media.Media3D.Vector3D.CrossProduct(tempLeft, tempNormal);
            tempUp.Normalize();

            Matrix3D baseMatrix = new Matrix3D(
                tempLeft.X, tempLeft.Y, tempLeft.Z, 0.0,
                tempUp.X, tempUp.Y, tempUp.Z, 0.0,
                tempNormal.X, tempNormal.Y, tempNormal.Z, 0.0,
                0.0, 0.0, 0.0, 1.0);
            // Rows are left, up, look. With Matrix3D's row-vector convention this maps camera axes
            // to world directions, and its inverse maps world into camera axes. If up is parallel
            // to look, the cross product is zero and the basis becomes NaN.
            return baseMatrix;
        }


        /// <summary>
        /// The translation sits in the bottom row because Matrix3D multiplies row vectors.
        /// </summary>
        private Matrix3D GetTranslateMatrix(double x, double y, double z)
        {
            return new Matrix3D(
                1.0f, 0.0f, 0.0f, 0.0f,
                0.0f, 1.0f, 0.0f, 0.0f,
                0.0f, 0.0f, 1.0f, 0.0f,
                x, y, z, 1.0f);
        }


        /// <summary>
        /// The look direction's length is the distance to the orbit pivot, so a unit look direction
        /// orbits about a point one unit ahead of the eye.
        /// </summary>
        private Point3D GetLookAtPoint()
        {
            return m_downPosition + m_downLookDirection;
        }


        /// <summary>
        /// Conjugates inMatrix so it acts in camera axes (x left, y up, z look): world to camera,
        /// apply, then back to world.
        /// </summary>
        private Matrix3D ApplyInBaseSpace(Matrix3D inMatrix)
        {
            //derive basic transform
            Matrix3D localSpace = GetInvBaseRotation();
            Matrix3D worldSpace = localSpace;
            worldSpace.Invert();

            //apply to inMatrix
            Matrix3D mat = inMatrix;
            mat.Prepend(worldSpace);
            mat.Append(localSpace);

            return mat;
        }


        /// <summary>
        /// Order matters: move the pivot to the origin, go into camera axes, rotate, return to
        /// world, then move the pivot back. Matrix3D.Rotate appends, so it lands between the two
        /// basis changes.
        /// </summary>
        private Matrix3D CalculateOrbitMatrix(Quaternion qDelta)
        {
            //derive basic transform
            Matrix3D localSpace = GetInvBaseRotation();
            Matrix3D worldSpace = localSpace;
            worldSpace.Invert();

            //get look at point
            Point3D actualLookAt = GetLookAtPoint();


            //build final transform
            Matrix3D mat = GetTranslateMatrix(-actualLookAt.X, -actualLookAt.Y, -actualLookAt.Z);
            mat.Append(worldSpace);
            mat.Rotate(qDelta);
            mat.Append(localSpace);
            mat.Append(GetTranslateMatrix(actualLookAt.X, actualLookAt.Y, actualLookAt.Z));

            return mat;
        }


        /// <summary>
        /// The snapshot is replaced on every Begin, so Cancel returns to the start of the current
        /// drag only.
        /// </summary>
        public void OrbitCameraBegin(double viewWidth, double viewHeight, System.Windows.Point mouseDownPt)
        {
            m_downMouse = mouseDownPt;

            //get camera parameters at mouse down
            m_downPosition = m_manipulatedCamera.Position;
            m_downLookDirection = m_manipulatedCamera.LookDirection;
            m_downUpDirection = m_manipulatedCamera.UpDirection;
        }


        public void OrbitCamera(double viewWidth, double viewHeight, System.Windows.Point mouseCurrPt)
        {
            // Any exception is swallowed, leaving whatever camera values were already set by this
            // step.
            try
            {
                // Calculate rotation in world space
                Quaternion qDelta = CalculateRotation(viewWidth, viewHeight, mouseCurrPt, m_downMouse);
                if (!qDelta.IsIdentity)
                {
                    // Calculate look to world space orbit transformation matrix
                    Matrix3D mat = CalculateOrbitMatrix(qDelta);



                    //move camera using transform
                    Point3D actualLookAt = GetLookAtPoint();
                    // A point one up-vector above the eye is transformed instead of the vector, so
                    // the pivot translation applies. Subtracting the new eye position then yields
                    // the rotated up.
                    Point3D pt = m_downPosition + m_downUpDirection; //true up

                    //set new camera position
                    m_manipulatedCamera.Position = mat.Transform(m_downPosition);
                    pt = mat.Transform(pt); //new up

                    //salt away new look dir and up dir into camera
                    m_manipulatedCamera.LookDirection = (actualLookAt - m_manipulatedCamera.Position);
                    m_manipulatedCamera.UpDirection = (pt - m_manipulatedCamera.Position);
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Nothing to do; the camera already holds the result of the last move.
        /// </summary>
        public void OrbitCameraEnd()
        {
        }


        public void OrbitCameraCancel()
        {
            m_manipulatedCamera.Position = m_downPosition;
            m_manipulatedCamera.LookDirection = m_downLookDirection;
            m_manipulatedCamera.UpDirection = m_downUpDirection;
        }


        /// <summary>
        /// Set and retrieve the Orbit sensitivity
        /// </summary>
        public double OrbitSensitivity
        {
            get { return m_orbitSensitivity; }
            set { m_orbitSensitivity = value; }
        }


		public void PanCameraBegin(double viewWidth, double viewHeight, System.Windows.Point mouseDownPt)
		{
			m_downMouse = mouseDownPt;

			//get camera parameters at mouse down
			m_downPosition = m_manipulatedCamera.Position;
			m_downLookDirection = m_manipulatedCamera.LookDirection;
			m_downUpDirection = m_manipulatedCamera.UpDirection;
		}


		public void PanCamera(double viewWidth, double viewHeight, System.Windows.Point mouseCurrPt)
		{
			try
			{
				//project mouse 2d point onto 3d space
                Vector3D proj3dCurrPt = ProjectToRelative2D(viewWidth, viewHeight, mouseCurrPt);
                Vector3D proj3dDownPt = ProjectToRelative2D(viewWidth, viewHeight, m_downMouse);
				Vector3D delta3dPt = proj3dCurrPt - proj3dDownPt;

				// A zero view height makes this infinite.
				double aspect = viewWidth / viewHeight;

				//default is unscaled pan
				Vector3D outVec = delta3dPt;

				//scale the pan by the camera type
				if (m_manipulatedCamera is PerspectiveCamera)
				{
					//get fieldOfView
					double fov = (m_manipulatedCamera as PerspectiveCamera).FieldOfView;

					//convert FOV to radians
					double fovRadians = fov * Math.PI / 180.0;

					//This uses the look direction to determine how
					//much to move in a plane perp to the look direction.
					double distToPlane = m_manipulatedCamera.LookDirection.Length * Math.Tan(fovRadians / 2.0);
					// Look length times tan(fov/2) is the half-width of the view at the pivot.
					// Example: length 10 and fov 90 give 10, so a drag of half the view width pans
					// 10 units. Y is divided by aspect because normalized y spans the height, not
					// the width.
					outVec = new Vector3D(distToPlane * delta3dPt.X, distToPlane * delta3dPt.Y / aspect, 0.0);
				}
				else if (m_manipulatedCamera is OrthographicCamera)
				{
					double width = (m_manipulatedCamera as OrthographicCamera).Width;
					double halfWidth = width / 2.0;
					// Width is the horizontal extent, so one normalized unit moves half of it.
					outVec = new Vector3D(halfWidth * delta3dPt.X, halfWidth * delta3dPt.Y / aspect, 0.0);
				}

				//apply translations to both camera location & camera focus
				Matrix3D mat = ApplyInBaseSpace(GetTranslateMatrix(-outVec.X, -outVec.Y, -outVec.Z));
				
				//set camera position
				m_manipulatedCamera.Position = mat.Transform(m_downPosition);


			}
			catch (Exception)
			{

			}
		}


		public void PanCameraEnd()
		{
		}


		public void PanCameraCancel()
		{
			m_manipulatedCamera.Position = m_downPosition;
			m_manipulatedCamera.LookDirection = m_downLookDirection;
			m_manipulatedCamera.UpDirection = m_downUpDirection;
		}


		public void ZoomCameraBegin(double viewWidth, double viewHeight, System.Windows.Point mouseDownPt)
		{
			m_downMouse = mouseDownPt;

			//get camera parameters at mouse down
			m_downPosition = m_manipulatedCamera.Position;
			m_downLookDirection = m_manipulatedCamera.LookDirection;
			m_downUpDirection = m_manipulatedCamera.UpDirection;
			// Width is recorded only for orthographic cameras; ZoomCameraCancel restores it.
			if (m_manipulatedCamera is OrthographicCamera)
			{
				m_downOrthoWidth = (m_manipulatedCamera as OrthographicCamera).Width;
			}
		}


        public void ZoomCamera(double viewWidth, double viewHeight, System.Windows.Point mouseCurrPt)
		{
			try
			{
                //project mouse 2d point onto 3d space
                Vector3D proj3dCurrPt = ProjectToRelative2D(viewWidth, viewHeight, mouseCurrPt);
                Vector3D proj3dDownPt = ProjectToRelative2D(viewWidth, viewHeight, m_downMouse);
                Vector3D delta3dPt = proj3dCurrPt - proj3dDownPt;




				double dist = m_downLookDirection.Length;

				if (m_manipulatedCamera is PerspectiveCamera)
				{
                    // Upward or leftward drag is positive and moves the eye back along the look
                    // direction. Example: distance 10, sensitivity 0.3, upward drag of 0.5 gives
                    // 1.5, so the distance becomes 11.5.
                    double deltaDist = dist * ZoomSensitivity * (delta3dPt.Y) + dist * -ZoomSensitivity * delta3dPt.X;


                    // Keeps the new eye-to-pivot distance from dropping below the near plane.
                    if ((dist + deltaDist) < m_manipulatedCamera.NearPlaneDistance)
                    {
                        deltaDist = m_manipulatedCamera.NearPlaneDistance - dist;
                    }

                    //derive delta 
                    Vector3D deltaVec = new Vector3D(0, 0, deltaDist);

                    //apply delta to eye position, look-at point
                    Matrix3D mat = ApplyInBaseSpace(GetTranslateMatrix(-deltaVec.X, -deltaVec.Y, -deltaVec.Z));
                    Point3D actualLookAt = GetLookAtPoint();


                    //move camera using transform
                    m_manipulatedCamera.Position = mat.Transform(m_downPosition);
                    // Recomputed so the look-at point stays fixed; its length becomes the new
                    // distance.
                    m_manipulatedCamera.LookDirection = (actualLookAt - m_manipulatedCamera.Position);




                    double distNow = m_manipulatedCamera.LookDirection.Length;
                    // A non-positive dot product means the eye has reached or passed the look-at
                    // point.
                    bool isNowZeroOrNeg = Vector3D.DotProduct(m_manipulatedCamera.LookDirection, m_downLookDirection) <= 0;

                    //if gone negative or passed nearplane, readjust to push againt it
                    if (isNowZeroOrNeg || distNow < m_manipulatedCamera.NearPlaneDistance)
                    {
                        double scale = m_manipulatedCamera.NearPlaneDistance / distNow;
                        m_manipulatedCamera.LookDirection = scale * m_downLookDirection;
                    }
				}
				else if (m_manipulatedCamera is OrthographicCamera)
				{
                    //set zoom constants
                    OrthographicCamera cam;
                    double fY;

                    cam = m_manipulatedCamera as OrthographicCamera;
                    // Positive factors are doubled, so widening is faster than narrowing. Example:
                    // sensitivity 0.3 and an upward drag of 0.5 give 0.15, doubled to 0.3, so
                    // width ×1.3. The same drag downward gives ×0.85.
                    fY = (m_zoomSensitivity * delta3dPt.Y) + (-m_zoomSensitivity * delta3dPt.X);

                    if(fY > 0)
                    {
                        fY *= 2.0;
                    }

                    fY = 1.0 + fY;

                    //never zoom by more than 90%
                    if(fY < 0.1)
                    {
                        // Keeps width positive and at least 10% of the width at mouse down.
                        fY = 0.1;
                    }

                    //calculate new width
                    cam.Width = fY * m_downOrthoWidth;
                }
			}
			catch (Exception)
			{
			}
		}

		public void ZoomCameraEnd()
		{
		}


		public void ZoomCameraCancel()
		{
			m_manipulatedCamera.Position = m_downPosition;
			m_manipulatedCamera.LookDirection = m_downLookDirection;
			m_manipulatedCamera.UpDirection = m_downUpDirection;
			if (m_manipulatedCamera is OrthographicCamera)
			{
				(m_manipulatedCamera as OrthographicCamera).Width = m_downOrthoWidth;
			}
		}


        /// <summary>
        /// Set and retrieve the Zoom sensitivity
        /// </summary>
		public double ZoomSensitivity
		{
			get { return m_zoomSensitivity; }
			set { m_zoomSensitivity = value; }
		}


		internal Point3D CalculateRectangleCentre( Rect3D rect )
		{
			return new Point3D(
				rect.X + (rect.SizeX / 2),
				rect.Y + (rect.SizeY / 2),
				rect.Z + (rect.SizeZ / 2));
		}


		internal Point3D CalculateRectangleOther(Rect3D rect)
		{
			return new Point3D(
				rect.X + rect.SizeX,
				rect.Y + rect.SizeY,
				rect.Z + rect.SizeZ);
		}


		/// <summary>
		/// View matrix with columns left, up, look. The translation row is the negated dot of the
		/// eye with each axis, so the eye maps to the origin looking along +z.
		/// </summary>
		internal Matrix3D CalculateWorld2Eye()
        {
            Vector3D up = m_manipulatedCamera.UpDirection;
            Vector3D dir = m_manipulatedCamera.LookDirection;

            up.Normalize();
            dir.Normalize();

            Vector3D left = Vector3D.CrossProduct(dir, up);
            left.Normalize();
            up = Vector3D.CrossProduct(left, dir);
            up.Normalize();

            Vector3D neg = new Vector3D(m_manipulatedCamera.Position.X, m_manipulatedCamera.Position.Y, m_manipulatedCamera.Position.Z);

            return new Matrix3D(
                left.X, up.X, dir.X, 0,
                left.Y, up.Y, dir.Y, 0,
                left.Z, up.Z, dir.Z, 0,
                -Vector3D.DotProduct(neg, left),
                -Vector3D.DotProduct(neg, up),
                -Vector3D.DotProduct(neg, dir),
                1);
        }


		public void FitCameraToExtents(
				double viewWidth,
				double viewHeight,
				Rect3D boundingBox )
        {
            double aspect = viewWidth / viewHeight;

            Point3D pt = CalculateRectangleCentre( boundingBox );
            Point3D pt1 = boundingBox.Location;
            Point3D pt2 = CalculateRectangleOther(boundingBox);

            // The eye is taken in world space, including Camera.Transform. The Transform is
            // cleared below, since the new position is already in world space.
            Point3D camWorldEye = m_manipulatedCamera.Transform.Transform( m_manipulatedCamera.Position );

            //camera direction towards the center
            Vector3D camNewDir = pt - camWorldEye;

            // Falls back to the current look direction, then to a fixed diagonal, when the eye
            // sits on the box centre.
            if ( camNewDir.LengthSquared < 0.0001 )
            {
                camNewDir = m_manipulatedCamera.LookDirection;

                if ( camNewDir.LengthSquared < 0.0001 )
                {
                    camNewDir = new Vector3D( -10, -10, -10 );
                }
            }
            
            m_manipulatedCamera.LookDirection = camNewDir;

            //camera position = center - dir 
            m_manipulatedCamera.Position = pt - camNewDir;
            m_manipulatedCamera.ClearValue( Camera.TransformProperty );

            Matrix3D mat = CalculateWorld2Eye();
            pt1 = mat.Transform(pt1);
            pt2 = mat.Transform(pt2);

            // Half the box diagonal. The view transform is rigid, so the length matches world
            // space. Example: a 2×2×1 box has diagonal 3, radius 1.5.
            double boundingSphereRadius = (pt2 - pt1).Length / 2;

            if (m_manipulatedCamera is PerspectiveCamera)
            {
                PerspectiveCamera cam = m_manipulatedCamera as PerspectiveCamera;

                //camera direction unit vector towards the center
                Vector3D center = m_manipulatedCamera.LookDirection;
                center.Normalize();
                
                //the minimum distance where the camera can be without
                //breaking the NearPlaneDistance
                double proposedDistance = m_manipulatedCamera.NearPlaneDistance
                    + boundingSphereRadius;

                //calculate the max angle (in radians), if the fieldOfView is
                //horizontal, we need to calculate the maxAngle using the aspect ratio
                double maxAngle;

                double fov = cam.FieldOfView;  // can be both vertical or horizontal, depening on Orientation
                const double DEG_TO_RADS = Math.PI / 180.0;

                if (viewWidth <= viewHeight)
                {
                    //Horizontal: half of the field of view
                    maxAngle = fov * DEG_TO_RADS / 2;
                }
                else
                {
                    //Vertical
                    double distanceBase = 1;  //any distance could do actually, 1 is the most convenient
                    double widthOfFOV = 2 * (Math.Tan(fov * DEG_TO_RADS / 2)) * distanceBase;

                    //inverse aspect ratio
                    double heightOfFOV = widthOfFOV / aspect;
                    // Example: fov 90 in an 800×400 view gives width 2 and height 1 at distance 1,
                    // angle 2·atan(0.5) ≈ 53.1°, and maxAngle ≈ 26.6°.
                    double angle = 2 * (Math.Atan2(heightOfFOV / 2, distanceBase));
                    maxAngle = angle / 2;
                }

                //if the max angle (vertical or horizontal) is lower than
                //the minimum angle needed for the perspective camera to
                //see the whole boundingSphere, then we take it as the
                //minimum distance.
                //NOTE: it must be seen bot vertically and horizontally
                double distance =
                    boundingSphereRadius / Math.Sin(maxAngle);
                // r / sin(angle) places the sphere tangent to the view cone; r 1.5 at 30° gives 3.
                // Taking the max with near + r keeps the whole sphere beyond the near plane.
                distance = Math.Max(proposedDistance, distance);

                //avoid near or null distances
                distance = Math.Max(0.01, distance);

                //set the camera position
                m_manipulatedCamera.Position =
                    pt - distance * center;
                // Look length equals the distance, so the orbit pivot and pan scaling both refer
                // to the box centre.
                m_manipulatedCamera.LookDirection =
                    distance * center;

                //set the far plane distance if necessary
                if (m_manipulatedCamera.FarPlaneDistance
                    < distance + boundingSphereRadius)
                {
                    // Extended so the far side of the sphere is not clipped; it is never shrunk.
                    m_manipulatedCamera.FarPlaneDistance =
                        distance + boundingSphereRadius;
                }
            }
            else if (m_manipulatedCamera is OrthographicCamera)
            {
                //we need to calculate the width and height of the box which
                //contains the sphere. Then, it has to be fit in the attribute
                //Width of the camera (the one with the biggest value).

                OrthographicCamera cam = m_manipulatedCamera as OrthographicCamera;

                if (viewWidth <= viewHeight)
                {
                    //Horizontal
                    cam.Width = boundingSphereRadius * 2.0;
                }
                else
                {
                    //Vertical
                    double realWidth = boundingSphereRadius * 2;
                    // In the other branch the diameter fits the width; here the width is widened
                    // by the aspect ratio.
                    cam.Width = aspect * realWidth;
                }
            }
            else
            {
                // Other camera types are only logged; look direction and position have already
                // been changed.
                Trace.WriteLine( "Unexpected camera type:  "
                    + m_manipulatedCamera.GetType() );
            }
        }


	}
}
