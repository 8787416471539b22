// A plain stand-in for the Unity engine, for running the scripts on .NET: the camera, with
// orthographic screen/world maths only; nothing is rendered.
namespace UnityEngine
{
	/// An orthographic view of the world onto the screen (or onto its target texture).
	public class Camera : Behaviour
	{
		private float aspectValue;
		private bool aspectSet;

		/// Half the view's height in world units.
		public float orthographicSize { get; set; }
		public float fieldOfView { get; set; }
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }

		public int pixelWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		public int pixelHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		/// Width over height: the pixel size's unless set.
		public float aspect
		{
			get
			{
				return aspectSet ? aspectValue : (float)pixelWidth / pixelHeight;
			}
			set
			{
				aspectValue = value;
				aspectSet = true;
			}
		}

		/// The first active, enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Component component in EngineLoop.sceneComponents)
				{
					Camera camera = component as Camera;
					if (camera != null && camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera")
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// A screen point (pixels; z = distance in front of the camera) in world space.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfHeight = orthographicSize;
			float halfWidth = orthographicSize * aspect;
			Vector3 local = new Vector3(
				(position.x / pixelWidth * 2f - 1f) * halfWidth,
				(position.y / pixelHeight * 2f - 1f) * halfHeight,
				position.z);
			return transform.position + transform.rotation * local;
		}

		/// A world point in screen pixels; z is its distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float halfHeight = orthographicSize;
			float halfWidth = orthographicSize * aspect;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(
				(local.x / halfWidth + 1f) * 0.5f * pixelWidth,
				(local.y / halfHeight + 1f) * 0.5f * pixelHeight,
				local.z);
		}
	}
}
