using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Changes scene behind a fade: out to fadeColor over the interval, load, then back in. Made on
/// first use and kept across scenes; a call while a fade runs is ignored.
/// </summary>
public class FadeManager : MonoBehaviour
{
	private static FadeManager instance;

	public Color fadeColor = Color.black;
	public float fadeAlpha;

	private bool isFading;
	private bool fadeIn;
	private float interval;
	private float time;
	private string nextScene;

	public static FadeManager Instance
	{
		get {
			if( instance == null )
			{
				instance = new GameObject( "FadeManager" ).AddComponent<FadeManager>();
				DontDestroyOnLoad( instance.gameObject );
			}
			return instance;
		}
	}

	public void LoadScene( string scene, float interval )
	{
		if( isFading ) return;
		isFading = true;
		fadeIn = false;
		this.interval = interval;
		time = 0;
		nextScene = scene;
	}

	void Update()
	{
		if( !isFading ) return;
		time += Time.deltaTime;
		float rate = interval > 0 ? Mathf.Clamp01( time / interval ) : 1f;
		fadeAlpha = fadeIn ? 1f - rate : rate;
		if( rate < 1f ) return;
		if( !fadeIn )
		{
			SceneManager.LoadScene( nextScene );
			fadeIn = true;
			time = 0;
		}
		else
		{
			isFading = false;
		}
	}
}
