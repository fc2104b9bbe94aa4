/*
 * Persistent singleton that plays short sound effects through a pool of eight AudioSources on
 * child objects. Play takes the first idle source, maps the enum to a file name and loads the clip
 * from Resources under Sound/se on every call. When all eight sources are busy, the sound is
 * dropped and Play returns false.
 */
using UnityEngine;

public class PlaySE : MonoBehaviour
{
	public static PlaySE Instance = null;

	public enum SE
	{
		Select1,
		Select2,
		Cancel,
		Focus,
		Drop,
		Combine,
		Rotate
	};

	class Channel
	{
		public GameObject go;
		public AudioSource source;
	}

	Channel[] PlaySeList;

	void Awake()
	{
		// A later copy destroys its own GameObject, so only the first instance survives scene
		// loads and gets a pool.
		if (Instance == null) {
			Instance = this;
		} else if (Instance != this) {
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		Initialize();
	}

	void Initialize()
	{
		PlaySeList = new Channel[8];
		for (int i = 0; i < PlaySeList.Length; i++) {
			Channel ch = new Channel();
			ch.go = new GameObject("SE");
			ch.go.transform.SetParent(transform);
			ch.source = ch.go.AddComponent<AudioSource>();
			PlaySeList[i] = ch;
		}
	}

	/// <summary>
	/// Returns the first idle channel in pool order, or null when every source is playing.
	/// </summary>
	Channel FindStopChannel()
	{
		foreach (Channel ch in PlaySeList) {
			if (!ch.source.isPlaying) {
				return ch;
			}
		}
		return null;
	}

	public bool Play(SE se)
	{
		Channel ch = FindStopChannel();

		if (ch == null) {
			return false;
		}

		string  file = IDto_File(se);

		AudioClip clip = (AudioClip)Resources.Load("Sound/se/" + file, typeof(AudioClip));
		if (clip != null) {
			ch.source.clip = clip;
			ch.source.Play();
			return true;
		}
		return false;
	}

	/// <summary>
	/// A value not handled by the switch yields an empty name.
	/// </summary>
	string IDto_File(SE se)
	{
		string ans = string.Empty;

		switch (se) {
			case SE.Select1:
				ans = "select1";
				break;
			case SE.Select2:
				ans = "select2";
				break;
			case SE.Cancel:
				ans = "cancel";
				break;
			case SE.Focus:
				ans = "focus";
				break;
			case SE.Drop:
				ans = "drop";
				break;
			case SE.Combine:
				ans = "combine";
				break;
			case SE.Rotate:
				ans = "rotate";
				break;
		}
		return ans;
	}

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
