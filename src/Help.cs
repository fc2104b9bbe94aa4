/*
 * Shows a sequence of help images one after another; each one fades in, waits for a click and
 * fades out. Open takes a list of image base names, loads the sprite for the current language and
 * an optional mask, and starts a state machine that Update advances every frame. The SpriteMask
 * added in Awake can reveal a separate SpriteRenderer passed in through AttachMask. Its cutoff is
 * animated before each image appears and after it fades. When the list runs out, the object
 * deactivates itself and IsClose turns true.
 */
using UnityEngine;

public class Help : MonoBehaviour
{
	//========================================
	//
	//
	//
	//========================================
	private void Awake()
	{
		// 一度だけ
		spriteRenderer	= gameObject.GetComponent<SpriteRenderer>();
		// Runs no later than the SetActive(true) in Open, so both references are set before Open
		// uses them.
		spriteMask		= gameObject.AddComponent<SpriteMask>();
	}



	//========================================
	//
	//
	//
	//========================================
	void Start()
	{
		// 言語取得
		LangIndex	= (int)GameManager.Instance.configInfo.language;
	}



	//========================================
	//
	//
	//
	//========================================
	enum FLOW
	{
		/// <summary>
		/// For each image the states run in this order, and NEXT loops back to MASKFADEIN until the
		/// list ends; SLEEP does nothing.
		/// </summary>
		SLEEP,
		MASKFADEIN,
		FADEIN,
		WAIT,
		FADEOUT,
		MASKFADEOUT,
		NEXT,
	};



	//========================================
	//
	//
	//
	//========================================
	void Update()
	{
		// Each fading state adds Time.deltaTime to passFade and clamps it to timeFade (0.5 s). It
		// resets passFade to 0 on the frame it moves on, so every phase starts from zero.
		switch( Flow )
		{
			case FLOW.SLEEP:
					break;

			case FLOW.MASKFADEIN:
					// Without an attached renderer there is nothing for the mask to reveal, so
					// each mask phase passes in a single frame.
					if( maskAttach == null )
					{
						passFade	= 0.0f;
						Flow		= FLOW.FADEIN;
					}
					else
					{
						passFade += Time.deltaTime;
						if( passFade >= timeFade )
						{
							passFade	= timeFade;
							Flow		= FLOW.FADEIN;
						}
						// The cutoff falls from 1 to 0; for example, 0.25 s in gives 1 - 0.25 /
						// 0.5 = 0.5, which gradually lets the attached renderer show inside the
						// mask.
						spriteMask.alphaCutoff = 1.0f - ( passFade / timeFade );
						if( Flow != FLOW.MASKFADEIN )
						{
							passFade	= 0.0f;
						}
					}
					break;

			case FLOW.FADEIN:
					// ヘルプキャンバスをフェードイン
					passFade += Time.deltaTime;
					if( passFade>=timeFade )
					{
						passFade	= timeFade;
						Flow		= FLOW.WAIT;
					}
					// Only alpha changes; colorFade stays white, so the sprite's own colours
					// appear unchanged once fully opaque.
					colorFade.a = passFade / timeFade;
					if( spriteRenderer != null )
					{
						spriteRenderer.color = colorFade;
					}
					break;

			case FLOW.WAIT:
					// クリックで次のヘルプへ移行
					if( Input.GetMouseButtonUp( 0 ) || Input.GetMouseButtonUp( 1 ) )
					{
						// Releasing either mouse button starts the fade-out.
						passFade	= 0.0f;
						Flow		= FLOW.FADEOUT;
					}
					break;

			case FLOW.FADEOUT:
					// ヘルプキャンバスをフェードアウト
					passFade += Time.deltaTime;
					if( passFade >= timeFade )
					{
						passFade	= timeFade;
						Flow		= FLOW.MASKFADEOUT;
					}
					colorFade.a = 1.0f - (passFade / timeFade);
					if( spriteRenderer != null )
					{
						spriteRenderer.color = colorFade;
					}
					if( Flow != FLOW.FADEOUT )
					{
						passFade	= 0.0f;
					}
					break;

			case FLOW.MASKFADEOUT:
					if( maskAttach == null )
					{
						passFade	= 0.0f;
						Flow		= FLOW.NEXT;
					}
					else
					{
						passFade += Time.deltaTime;
						if( passFade >= timeFade )
						{
							passFade	= timeFade;
							Flow		= FLOW.NEXT;
						}
						// The reverse of MASKFADEIN: the cutoff climbs from 0 back to 1 and hides
						// the attached renderer again before the next image.
						spriteMask.alphaCutoff = passFade / timeFade;
						if( Flow != FLOW.MASKFADEOUT )
						{
							passFade	= 0.0f;
						}
					}
					break;

			case FLOW.NEXT:
					// 次のヘルプイメージへ
					++helpIndex;
					// LoadSprite returns null once helpIndex passes the end of the list, which
					// ends the sequence; a name whose sprite is missing ends it at that point too.
					spriteRenderer.sprite = LoadSprite( helpIndex );
					if( spriteRenderer.sprite == null )
					{
						// 終了
						bClose = true;
						// Deactivating stops Update, and bClose lets the caller detect the end
						// through IsClose.
						gameObject.SetActive( false );
						Flow = FLOW.SLEEP;
					}
					else
					{
						if( spriteMask != null )
						{
							// マスクイメージの更新
							spriteMask.sprite = LoadMask( helpIndex );

							if( spriteMask.sprite != null )
							{
								spriteMask.alphaCutoff		= 1.0f;
								if( maskAttach != null )
								{
									maskAttach.maskInteraction	= SpriteMaskInteraction.VisibleInsideMask;
								}
							}
							else
							{
								// For an image without a mask the attached renderer is drawn
								// normally, though the mask phases still take their full time
								// while a renderer is attached.
								if( maskAttach != null )
								{
									maskAttach.maskInteraction = SpriteMaskInteraction.None;
								}
							}
						}

						// マスクが更新されたらフェードイン
						passFade	= 0.0f;
						Flow		= FLOW.MASKFADEIN;
					}
					break;
		}
	}



	//========================================
	//
	//
	//
	//========================================
	public void Open( string[] list )
	{
		// Read here as well, because a freshly created instance is opened before its Start has
		// run; Start only runs after the SetActive(true) below.
		LangIndex	= (int)GameManager.Instance.configInfo.language;

		// ヘルプリストを開始する
		helpList	= list;
		helpIndex	= 0;

		// 閉じていない
		bClose = false;

		// オンにする
		gameObject.SetActive( true );

		// フェードインする
		colorFade.a	= 0.0f;
		if( spriteRenderer != null )
		{
			spriteRenderer.color	= colorFade;
			// Names are built as "Images/" + name + "_" + language index, so "help1" in Japanese
			// loads "Images/help1_2"; the mask uses the suffix "_m" for every language.
			spriteRenderer.sprite	= LoadSprite( helpIndex );
		}

		if( spriteMask != null )
		{
			spriteMask.sprite	= LoadMask( helpIndex );

			if( spriteMask.sprite != null )
			{
				// マスクの初期設定
				int maskSortingLayerId		= spriteMask.sortingLayerID;
				// Assigning sortingLayerName is used here to look up layer ids. The front bound
				// becomes ConfigList, the back bound Gallery, and the mask's own layer is restored
				// afterwards, so with the custom range on, the mask affects only renderers between
				// those layers.
				spriteMask.sortingLayerName	= "ConfigList";
				spriteMask.frontSortingLayerID = spriteMask.sortingLayerID;
				spriteMask.sortingLayerName	= "Gallery";
				spriteMask.backSortingLayerID	= spriteMask.sortingLayerID;
				spriteMask.sortingLayerID	= maskSortingLayerId;

				// Starting at cutoff 1 keeps the attached renderer hidden until MASKFADEIN lowers
				// the cutoff.
				spriteMask.alphaCutoff		= 1.0f;
				spriteMask.isCustomRangeActive = true;
				if( maskAttach != null )
				{
					maskAttach.maskInteraction	= SpriteMaskInteraction.VisibleInsideMask;
				}
			}
			else
			{
				if( maskAttach != null )
				{
					maskAttach.maskInteraction = SpriteMaskInteraction.None;
				}
			}
		}

		// フェードインのアニメーション処理開始
		passFade	= 0.0f;
		Flow		= FLOW.MASKFADEIN;
	}



	//========================================
	//
	//
	//
	//========================================
	public bool IsClose()
	{
		// True before the first Open and again once the last image has faded out.
		return bClose;
	}



	//========================================
	//
	//
	//
	//========================================
	public void AttachMask( SpriteRenderer attach )
	{
		// 古いmask_attachを隠しておく
		if( maskAttach != null )
		{
			// Resetting the previous target to None makes it draw normally instead of staying tied
			// to this mask.
			maskAttach.maskInteraction = SpriteMaskInteraction.None;
		}

		// 指定されたオブジェクトをマスク内だけ表示するようにする
		maskAttach = attach;
		if( maskAttach != null )
		{
			maskAttach.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
		}
	}



	//========================================
	//
	//
	//
	//========================================
	Sprite LoadSprite( int idx )
	{
		// An index at or past the end gives null, which Update treats as the end of the list.
		if( idx >= helpList.Length ) { return null; }

		Sprite sprite = ( Resources.Load( "Images/" + helpList[idx] + "_" + LangIndex, typeof( Sprite ) ) ) as Sprite;

		return sprite;
	}



	//========================================
	//
	//
	//
	//========================================
	Sprite LoadMask( int idx )
	{
		if( idx >= helpList.Length ) { return null; }

		Sprite sprite = ( Resources.Load( "Images/" + helpList[idx] + "_m", typeof( Sprite ) ) ) as Sprite;

		return sprite;
	}



	Color colorFade	= new Color( 1, 1, 1, 0 );
	SpriteRenderer spriteRenderer;
	string[] helpList;
	int helpIndex;

	SpriteMask spriteMask;      // ピースに画面以外の外部でマスクがかかっていた時の対策用
	SpriteRenderer maskAttach;  // マスクをかけるコンポーネントのGameObject
	bool bClose	= true;         // ヘルプ終了

	int LangIndex;              // 現在選択中の言語

	/// <summary>
	/// Each of the four fading phases lasts this long, so with a mask target attached, one image
	/// takes 2 s plus the wait for a click.
	/// </summary>
	const float timeFade = 0.5f;    // フェードインアウトの時間
	float passFade;                 // 経過時間
	FLOW Flow;                      // フェードイン・フェードアウトのフロー情報
}
