using UnityEngine;

/// <summary>
/// Keeps its camera's viewport at the given aspect inside the screen, with bars above and below
/// or at the sides.
/// </summary>
public class AspectCamera : MonoBehaviour
{
	public Vector2 aspect = new Vector2( 16, 9 );

	void Start()
	{
		UpdateRect();
	}

	void Update()
	{
		UpdateRect();
	}

	void UpdateRect()
	{
		Camera camera = GetComponent<Camera>();
		if( camera == null || aspect.y == 0 ) return;
		float target = aspect.x / aspect.y;
		float screen = (float)Screen.width / Screen.height;
		if( screen > target )
		{
			float w = target / screen;
			camera.rect = new Rect( ( 1f - w ) * 0.5f, 0f, w, 1f );
		}
		else
		{
			float h = screen / target;
			camera.rect = new Rect( 0f, ( 1f - h ) * 0.5f, 1f, h );
		}
	}
}
