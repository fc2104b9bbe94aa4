/*
 * Plays a completion sequence over a given picture. Play builds the sprites and starts a state
 * machine, and Update advances it each frame while bPlay is set. The screen fades to white through
 * a mask, the mask fades out to show the picture, and after a pause ten layout images spin in one
 * after another. A mouse click then fades the BGM and slides each image up and out, after which
 * the state returns to WAIT and IsPlay turns false.
 */
using UnityEngine;

public class Complete : MonoBehaviour {
	//画像レイアウト
	private ImageLayoutLib.ImageLayout imageLayout	= null;
	//----------------------------------

	private bool bPlay				= false;
	/// <summary>
	/// States run in declared order from WHITEOUT to OUT; WAIT is idle both before the first Play
	/// and after the exit.
	/// </summary>
	private enum FLOW{
		WHITEOUT = 0,
		TEXIN,
		INWAIT,
		IN,
		WAITINPUT,
		OUT,
		WAIT,
	};
	private FLOW Flow			= FLOW.WAIT;
	//エフェクト再生画像
	private GameObject objMain = null;
	private SpriteRenderer srMask = null;

	//白フェード用カラー
	private Color colMask = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
	private float	waitPass	= 0.0f;
	//--
	private float	delay		= 0.15f;
	/// <summary>
	/// rot_speed ends each image's animation in both IN and OUT; pos_speed only sets the length of
	/// the exit slide and fade.
	/// </summary>
	private float	rot_speed	= 1.5f;
	private float	pos_delay	= 0.08f;
	private float	pos_speed	= 0.5f;

	//--------
	private struct ImageInfo {
		public ImageLayoutLib.Object.ObjImage	img;
		public Color col;
		public Quaternion r;
		public Vector3 scale;
		public Vector3 pos;
		public Vector3 pos_delta;
		public bool play;
		public float pass;
		public float delay;
	}
	private ImageInfo[] info = new ImageInfo[10];

	void Awake(){
		//UI用意
		GameObject objImage = ImageLayoutLib.ImageLayout.Load( "Images/Complete", 1, null, 100.0f, true );
		if( objImage != null ){
			ImageLayoutLib.ImageLayout comLayout = objImage.GetComponent<ImageLayoutLib.ImageLayout>();
			if( comLayout != null ){
				Vector2 canvas = comLayout.GetCanvasSize();
				comLayout.RegistActionFunc( OnAction );
				comLayout.Realize( false, canvas );
				comLayout.SetSortingLayerName( "Config" );//指定のソートレイヤーに変更
				// Images are looked up as img0 to img9; a missing name leaves img null, and Play
				// skips that slot.
				for( int i = 0; i < 10; i++ ){
					info[ i ]		= new ImageInfo();
					info[ i ].img	= comLayout.FindObject( "img" + i ) as ImageLayoutLib.Object.ObjImage;
				}
				comLayout.gameObject.transform.SetParent( this.gameObject.transform );
			}
			imageLayout	= comLayout;
		}
		if( imageLayout == null ){
			return;
		}
	}

	void Update(){
		if( bPlay == true ){
			switch( Flow ){
			case FLOW.WHITEOUT:
				if( srMask != null ){
					waitPass += Time.deltaTime;
					// Mask alpha rises linearly from 0 to 1 over 0.5 s; without a mask the state
					// ends at once.
					if( waitPass >= 0.5f ){
						waitPass	= 0.5f;
						Flow		= FLOW.TEXIN;
					}
					colMask.a			= waitPass / 0.5f;
					srMask.color		= colMask;
				}else{
					Flow	= FLOW.TEXIN;
				}
				// The picture is switched on only once the screen is fully white.
				if( Flow == FLOW.TEXIN ){
					waitPass			= 0.0f;
					//------
					if( objMain != null ){
						objMain.SetActive( true );
					}
				}
				break;
			case FLOW.TEXIN:
				if( objMain != null ){
					waitPass += Time.deltaTime;
					if( waitPass >= 0.5f ){
						waitPass	= 0.5f;
						Flow		= FLOW.INWAIT;
					}
					// Alpha falls from 1 to 0 over 0.5 s, revealing the picture, since the mask's
					// sorting order 1 keeps it on top.
					colMask.a			= 1.0f - waitPass / 0.5f;
					srMask.color		= colMask;
					if( Flow == FLOW.INWAIT ){
						waitPass			= 0.0f;
					}
				}else{
					waitPass			= 0.0f;
					Flow				= FLOW.INWAIT;
				}
				break;

			case FLOW.INWAIT:
				waitPass += Time.deltaTime;
				// Pause of 1.5 s before the images appear.
				if( waitPass >= 1.5f ){
					Flow		= FLOW.IN;
				}
				break;

			case FLOW.IN:
				bool bSpinning	= false;

				for( int i = 0; i < 10; i++ ){
					if( info[ i ].play == true ){
						if( info[ i ].delay > 0.0f ){
							info[ i ].delay -= Time.deltaTime;
							if( info[ i ].delay <= 0.0f ){
								// Carry the overshoot into pass so the time of the frame that
								// ended the delay is not lost.
								info[ i ].pass	= -info[ i ].delay;
								info[ i ].delay	= 0.0f;
							}
						}else{
							info[ i ].pass		+= Time.deltaTime;
						}
						if( info[ i ].pass >= rot_speed ){
							info[ i ].pass		= rot_speed;
							info[ i ].play		= false;
							info[ i ].r			= Quaternion.identity;
							info[ i ].scale		= Vector3.one;
							info[ i ].col		= Color.white;
						}else{
							if( info[ i ].delay <= 0.0f ){
								//回転
								float rot		= 360 * 3;
								// wRot falls from 1 to 0 and slows near the end: at pass 0.75 s,
								// sin(pi/4) is about 0.707, so wRot is 0.293, giving a turn of
								// about 316 degrees and a scale of about 1.59, against 1080
								// degrees and scale 3 at the start.
								float td		= Mathf.Lerp( 0.0f, 90.0f * Mathf.PI / 180.0f, info[ i ].pass / rot_speed );
								float wRot		= 1.0f - Mathf.Sin( td );
								info[ i ].r		= Quaternion.AngleAxis( rot * wRot, Vector3.up );
								wRot			= 2.0f * wRot + 1.0f;
								info[ i ].scale.x	= wRot;
								info[ i ].scale.y	= wRot;
								//フェード
								wRot		= Mathf.Lerp( 0.0f, 2.0f, info[ i ].pass / rot_speed );
								if( wRot > 1.0f ){
									wRot = 1.0f;
								}
								info[ i ].col.a	= wRot;
							}
						}
						//変更
						if( info[ i ].delay <= 0.0f ){
							info[ i ].img.SetRotate( info[ i ].r );
							info[ i ].img.SetScale( info[ i ].scale );
							info[ i ].img.SetColor( info[ i ].col );
						}
						// A slot that finished this frame still counts, so its final values are
						// applied before the state moves on.
						bSpinning		= true;
					}
				}
				if( bSpinning == false ){
					Flow		= FLOW.WAITINPUT;
				}
				break;

			case FLOW.WAITINPUT:
				if( Input.GetMouseButtonUp( 0 ) == true
			 	||	Input.GetMouseButtonUp( 1 ) == true ){	//左クリックか右クリック
					//入力有りなら、終了
					Flow		= FLOW.OUT;
					//BGM停止
					SoundTable2.Instance.FadeStopBGM( 0.5f );
					for( int i = 0; i < 10; i++ ){
						// Slot i waits i*0.08 s, so the last starts 0.72 s after the click.
						info[ i ].delay	= i * pos_delay;
						info[ i ].pass	= 0.0f;
						info[ i ].play	= true;
					}
				}
				break;

			case FLOW.OUT:
				bool bLeaving	= false;

				for( int i = 0; i < 10; i++ ){
					if( info[ i ].play == true ){
						if( info[ i ].delay > 0.0f ){
							info[ i ].delay -= Time.deltaTime;
							if( info[ i ].delay <= 0.0f ){
								info[ i ].pass	= -info[ i ].delay;
								info[ i ].delay	= 0.0f;
							}
						}else{
							info[ i ].pass		+= Time.deltaTime;
						}
						if( info[ i ].pass >= rot_speed ){
							info[ i ].pass		= rot_speed;
							info[ i ].play		= false;
							info[ i ].col.a		= 0.0f;
						}else{
							if( info[ i ].delay <= 0.0f ){
								//移動
								float mov		= 100.0f;
								// w rises from 0 to 1, lifting the image 100 units while its alpha
								// falls to 0. Mathf.Lerp clamps the ratio, so after 0.5 s the
								// values hold until pass reaches rot_speed, giving each slot 1.5 s
								// and the whole exit about 2.22 s.
								float td		= Mathf.Lerp( 90.0f * Mathf.PI / 180.0f, 180.0f * Mathf.PI / 180.0f, info[ i ].pass / pos_speed );
								float w			= 1.0f - Mathf.Sin( td );
								info[ i ].pos_delta.y	= mov * w;
								//フェード
								w				= 1.0f - w;
								info[ i ].col.a	= w;
							}
						}
						//変更
						if( info[ i ].delay <= 0.0f ){
							info[ i ].img.SetPosition( info[ i ].pos + info[ i ].pos_delta );
							info[ i ].img.SetColor( info[ i ].col );
						}
						bLeaving		= true;
					}
				}
				if( bLeaving == false ){
					Flow		= FLOW.WAIT;
					// Clearing bPlay is what IsPlay reports as the end.
					bPlay		= false;
				}
				break;

			case FLOW.WAIT:
				break;
			}
		}
	}

	/// <summary>
	/// Registered with the layout in Awake; it ignores every action.
	/// </summary>
	void OnAction( int player, ImageLayoutLib.ACTION act, string name ){
	}

	public void Play( Texture2D tex ){
		bPlay			= true;
		Flow			= FLOW.WHITEOUT;

		//サウンド再生
		SoundTable2.Instance.PlayComplete();

		//------
		if( tex != null ){
			// Without a texture there is no picture, and TEXIN moves straight to INWAIT, leaving
			// the mask at the alpha WHITEOUT reached.
			objMain	= CreateMainSprite( tex );
		}
		//マスクスプライト
		GameObject objMask	= CreateMaskSprite( tex );
		srMask				= objMask.GetComponent<SpriteRenderer>();

		//初期化
		for( int i = 0; i < 10; i++ ){
			if( info[ i ].img != null ){
				info[ i ].col	= new Color( 1.0f, 1.0f, 1.0f, 0.0f );
				info[ i ].r		= new Quaternion();
				info[ i ].scale	= new Vector3( 0.0f, 0.0f, 1.0f );
				if( info[ i ].img != null ){
					info[ i ].pos	= info[ i ].img.GetOrgPosition();
				}
				info[ i ].pos_delta	= Vector3.zero;
				info[ i ].play	= false;
				info[ i ].pass	= 0.0f;
				// Scale 0 and alpha 0 hide each image until its delay runs out in IN.
				info[ i ].delay	= i * delay;
				info[ i ].img.SetColor( info[ i ].col );
				info[ i ].play	= true;
			}
		}

		gameObject.SetActive( true );

	}

	public bool IsPlay(){
		return bPlay;
	}

	private GameObject CreateMaskSprite( Texture2D tex ){
		//幅
		float width		= 1.0f;
		float height	= 1.0f;
		if( tex != null ){
			// The mask's scale is the texture size divided by 16, or 1 by 1 without one.
			width		= tex.width / 16.0f;
			height		= tex.height / 16.0f;
		}
		//生成
		Sprite sprWhite	= (Sprite)Resources.Load( "Images/white", typeof( Sprite ) );
		GameObject objSprite	= new GameObject( "mask sprite" );
		SpriteRenderer srSprite	= objSprite.AddComponent<SpriteRenderer>();
		srSprite.sprite			= sprWhite;
		srSprite.color			= colMask;
		srSprite.sortingLayerName	= "Config";
		srSprite.sortingOrder		= 1;
		//配置
		objSprite.transform.SetParent( gameObject.transform );
		// Same x and y as the picture, but at z 90.
		objSprite.transform.localPosition	= new Vector3( 792, 992, 90 );
		objSprite.transform.localScale		= new Vector3( width, height, 1 );

		return objSprite;
	}

	private GameObject CreateMainSprite( Texture2D tex ){
		GameObject objSprite	= new GameObject( "main sprite" );
		SpriteRenderer srSprite	= objSprite.AddComponent<SpriteRenderer>();

		//スプライト準備
		Rect rc				= new Rect( 0,0, tex.width, tex.height );
		// Pivot at the top centre and one pixel per unit, so the picture hangs down from its
		// position at full pixel size.
		srSprite.sprite		= Sprite.Create( tex, rc, new Vector2( 0.5f, 1.0f ), 1.0f );

		srSprite.sortingLayerName	= "Config";
		srSprite.sortingOrder		= 0;
		//配置
		objSprite.transform.SetParent( gameObject.transform );
		objSprite.transform.localPosition	= new Vector3( 792, 992, 100 );
		objSprite.SetActive( false );

		return objSprite;
	}

}
