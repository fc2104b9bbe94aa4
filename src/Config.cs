/*
 * Drives a configuration panel built from an image layout: two volume sliders, three language
 * buttons, a scrolling five-row list of BGM folders, previous/next track controls and a
 * played-track counter. Start builds the layout, scroll bar and sliders once. Open shows the
 * panel, starts a file watcher on the BGM folder and rebuilds the list. Closing or cancelling
 * disposes the watcher, saves global data and deactivates the object. OnAction receives button
 * presses, while Update handles slider drags, wheel scrolling, folder-change refreshes and the
 * counter. The scroll buttons, wheel and scroll bar all change topBgmIndex, and SetBgmFolderList
 * redraws the rows from topBgmIndex, selFolder and bgmFolder.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class Config : MonoBehaviour
{
	/// <summary>
	/// Index 0 is the BGM slider and index 1 the SE slider; rectSlider, PosToVol and SetVolume use
	/// the same ids.
	/// </summary>
	private GameObject[] objSlider = new GameObject[2];
	private ImageLayoutLib.ImageLayout imageLayout;
	private Rect[] rectSlider = new Rect[2];
	/// <summary>
	/// Starts true; Open clears it, the close and cancel paths set it again, and IsClose reports
	/// it.
	/// </summary>
	private bool bClose = true;
	bool drag = false;

	/// <summary>
	/// Slider id grabbed by the current click, or -1 when no knob is held.
	/// </summary>
	int pushID = -1;
	int selLang = 0;
	int activeLang = -1;
	ImageLayoutLib.Object.ObjText[] bgmList = new ImageLayoutLib.Object.ObjText[5];
	List<string> bgmFolder = null;
	int selFolder = 0;
	/// <summary>
	/// Folder index shown in the first of the five list rows, kept between 0 and topBgmIndexMax.
	/// </summary>
	int topBgmIndex;
	int topBgmIndexMax;
	Rect listScrollArea;
	GameObject objScroll;
	ScrollBar scrollBar;
	ImageLayoutLib.Object.ObjText bgmCount;
	/// <summary>
	/// Track index the counter last showed; -1 forces a refresh on the next Update.
	/// </summary>
	int bgmPlayNo;
	int bgmCountMax;
	FileSystemWatcher watcher;
	bool updateBGMFolder = false;		//フォルダ内容に変更がある

	void Start()
	{
		this.selLang = (int)GameManager.Instance.configInfo.language;
		this.activeLang = -1;
		if( imageLayout == null ){
			GameObject imgLayout = ImageLayoutLib.ImageLayout.Load( "Images/config", 1, null, 100, false );
			if( imgLayout != null ){

				ImageLayoutLib.ImageLayout cmp = imgLayout.GetComponent<ImageLayoutLib.ImageLayout>();
				if( cmp != null ){

					Vector2 sysSize = cmp.GetCanvasSize();
					cmp.RegistActionFunc( this.OnAction );
					cmp.Realize( false,
								sysSize,
								null,
								true,
								0 );
					cmp.SetSortingLayerName( "Config" );

					ImageLayoutLib.Object.ObjTransButton obj = cmp.FindObject("bgbtn") as ImageLayoutLib.Object.ObjTransButton;
					if( obj != null ){
						Vector3 p = obj.transform.localPosition;
						p.z = 50;
						obj.transform.localPosition = p;
					}


					// Slider track rectangles; their x and width span the volume range 0 to 10.
					rectSlider[0] = cmp.GetLocatorMapRectLB("bgm");
					rectSlider[1] = cmp.GetLocatorMapRectLB("se");

					for( int i=0; i<5; ++i ){
						bgmList[i] = cmp.FindObject("list"+(i+1)) as ImageLayoutLib.Object.ObjText;
						bgmList[i].SetSize(30);
						bgmList[i].SetColor( Color.black );
						bgmList[i].SetSortingLayerName("ConfigList");
						bgmList[i].SetTextAnchor(TextAnchor.UpperLeft);
						Vector3 p = bgmList[i].GetOrgPosition();
						p.x -= 485;
						bgmList[i].SetPosition(p);
					}
					bgmCount = cmp.FindObject("bgmcount") as ImageLayoutLib.Object.ObjText;
					bgmCount.SetTextAnchor(TextAnchor.UpperCenter);
					Vector3 cp = bgmCount.GetOrgPosition();
					Vector2 cs = bgmCount.GetAreaSize();
					cp.x -= cs.x / 2;
					bgmCount.SetPosition(cp);
					bgmCount.SetSortingLayerName("ConfigList");
					bgmCount.SetColor(Color.black);
					bgmCount.SetSize(24);

					// Wheel scrolling is accepted only while the cursor is inside this rectangle.
					listScrollArea = cmp.GetLocatorMapRectLB("bgmlistarea");

                    GameObject pref = (GameObject)Resources.Load("Prefab/ScrollBar");
                    objScroll = Instantiate(pref);
					scrollBar = objScroll.GetComponent<ScrollBar>();
					Rect scrollArea = cmp.GetLocatorMapRectLB("scrollarea");
					this.scrollBar.SetArea( scrollArea );
					this.scrollBar.SetCallback( OnScroll );
					this.scrollBar.ChangeSprite("Images/configscroll");
					this.scrollBar.SetSortingLayer("ConfigList");
					this.scrollBar.SetZ( 10 );
					// As a child of the layout, the scroll bar moves with the layout and is
					// destroyed along with it.
					objScroll.transform.SetParent( imgLayout.transform );

				}
				this.imageLayout = cmp;
				imgLayout.transform.SetParent( this.transform );
			}
		}


		int vol_bgm = GameManager.Instance.configInfo.vol_bgm;
		int vol_se = GameManager.Instance.configInfo.vol_se;

		// The sliders are placed from rectSlider, so they are created only after the layout has
		// filled those rectangles.
		this.objSlider[0] = CreateSlider( "bgm" );
		this.objSlider[1] = CreateSlider( "se" );
		AdjustSliderPosition( 0, vol_bgm );
		AdjustSliderPosition( 1, vol_se );

		ChangeLangMode( this.selLang, this.activeLang );
		InitBgmFolderList();
		SetBgmFolderList();

		// Open can run before Start on the first opening; in that case bClose is already false,
		// and this enables the watcher that Open created.
		if( this.bClose == false ){
			watcher.EnableRaisingEvents = true;
		}
	}

	/// <summary>
	/// FileSystemWatcher raises this on a thread-pool thread, so it only sets a flag, and Update
	/// does the rebuild on the main thread.
	/// </summary>
	void OnUpdateFolder( object source, FileSystemEventArgs e )
	{
		Debug.Log("Update BGM folder.");
		this.updateBGMFolder = true;
	}


	/// <summary>
	/// The trigger BoxCollider lets the raycast in Update hit the knob, and the knob is a child of
	/// this object.
	/// </summary>
	private GameObject CreateSlider( string name )
	{
		GameObject obj = new GameObject( name );
		SpriteRenderer sr = obj.AddComponent<SpriteRenderer>();
		sr.sprite = Resources.Load<Sprite>("Images/config_slider");
		sr.sortingLayerName = "Config";
		sr.sortingOrder = 10;
		BoxCollider bc = obj.AddComponent<BoxCollider>();
		bc.isTrigger = true;
		obj.transform.SetParent( this.transform );

		return obj;
	}


	/// <summary>
	/// Places the knob for a volume of 0 to 10 along the track, centred vertically. Example: width
	/// 200 and vol 5 give x = rect.x + 100.
	/// </summary>
	private void AdjustSliderPosition(int id, int vol )
	{
		float w = rectSlider[id].width;
		float d = vol/10.0f*w;
		float x = rectSlider[id].x + d;
		float y = rectSlider[id].y + rectSlider[id].height*0.5f;
		this.objSlider[id].transform.localPosition = new Vector3( x, y, 40 );
	}





	void Update()
	{
		// After a folder change, rebuilds the sound table and folder list, then writes the
		// selected folder back to the config, because InitBgmFolderList may have fallen back to
		// the first folder.
		if( updateBGMFolder ){
			updateBGMFolder = false;
			GameManager.Instance.MakeSoundTable();
			InitBgmFolderList();
			SetBgmFolderList();
			UpdateBGMCounter();
			// selFolder stays -1 only when the folder list is empty.
			if( selFolder != -1 ){
				GameManager.Instance.configInfo.bgmfolder = bgmFolder[selFolder];
			}
		}

		// A click starts a drag only when the raycast hits one of the two knobs.
		if( Input.GetMouseButtonDown(0) ){
			pushID = -1;
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			if( Physics.Raycast( ray, out hit ) ){
				for( int i=0; i<2; ++i ){
					if( hit.collider.gameObject == this.objSlider[i] ){
						pushID = i;
						drag = true;
						break;
					}
				}
			}
		}

		// While dragging, the knob follows the cursor clamped to the track, and the volume is
		// applied live every frame.
		if( drag == true && pushID != -1 ){
			Vector2 pos = Camera.main.ScreenToWorldPoint( Input.mousePosition );
			float x;
			if( pos.x <= rectSlider[pushID].x ){
				x = rectSlider[pushID].x;
			}else if( pos.x >= rectSlider[pushID].x+rectSlider[pushID].width ){
				x = rectSlider[pushID].x+rectSlider[pushID].width;
			}else{
				x = pos.x;
			}
			float y = rectSlider[pushID].y + rectSlider[pushID].height*0.5f;
			this.objSlider[pushID].transform.localPosition = new Vector3( x, y, 40 );
			int vol = PosToVol( pushID, x - rectSlider[pushID].x );
			this.SetVolume( pushID, vol );
		}
		// On release the knob snaps to the nearest step; releasing the SE knob plays a sample
		// effect at the new volume.
		if( Input.GetMouseButtonUp(0) ){
			if( pushID != -1 ){
				float x = this.objSlider[pushID].transform.localPosition.x;
				int vol = PosToVol( pushID, x - rectSlider[pushID].x );
				AdjustSliderPosition( pushID, vol );
				if( pushID == 1 ){
					PlaySE( SoundTable2.SE.Favorite );
				}
			}
			drag = false;
			pushID = -1;
		}

		// A positive wheel value moves the list up one row and a negative one moves it down. Both
		// stay within 0..topBgmIndexMax and are mirrored in the scroll bar.
		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if( wheel != 0 ){
            var pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            //  スクロールバー範囲内のみ反映
            if (listScrollArea.Contains(pos)) {
                if ( wheel > 0 ){
					if( this.topBgmIndex > 0 ){
                        this.topBgmIndex--;
                        this.scrollBar.SetPosition(this.topBgmIndex);
						SetBgmFolderList();
					}
				}else{
					if( this.topBgmIndex < topBgmIndexMax ){
						this.topBgmIndex++;
                        this.scrollBar.SetPosition(this.topBgmIndex);
						SetBgmFolderList();
					}
				}
			}
		}
		// Polls the playing track each frame, so a track change made elsewhere also updates the
		// counter.
		if( this.bgmPlayNo != SoundTable2.Instance.GetBGMIndex() ){
			UpdateBGMCounter();
		}
	}


	/// <summary>
	/// Shows a 1-based position; for example, index 2 of 12 tracks displays 3 / 12.
	/// </summary>
	public void UpdateBGMCounter()
	{
		this.bgmPlayNo = SoundTable2.Instance.GetBGMIndex();
		this.bgmCountMax = SoundTable2.Instance.GetTableCount();
		bgmCount.SetText( (this.bgmPlayNo+1)+" / "+this.bgmCountMax );
	}

	/// <summary>
	/// Converts an offset from the track's left edge into a 0..10 step, rounding to the nearest
	/// step by adding half a step before truncating. Example: width 200 gives steps of 20, so
	/// offset 47 becomes 57/20 = 2.85, which gives 2. Offset 55 gives 3, and the right end at 200
	/// gives 10.
	/// </summary>
	private int PosToVol( int id, float pos )
	{
		float w = rectSlider[id].width;
		w /= 10.0f;
		pos += w*0.5f;
		float v = pos / w;
		if( v < 0 ){
			v = 0;
		}
	
		return (int)v;
	}

	/// <summary>
	/// Stores the volume in the config, which the close path saves, and applies it to the sound
	/// table.
	/// </summary>
	private void SetVolume( int id, int vol )
	{
        switch( id ){
		case 0:
			GameManager.Instance.configInfo.vol_bgm = vol;
            SoundTable2.Instance.SetBGMVolume( vol );
			break;
		case 1:
			GameManager.Instance.configInfo.vol_se = vol;
            SoundTable2.Instance.SetSEVolume( vol );
			break;
		}
	}

	// ----------------------------------------------
	//  ImageLayout Action Callback
	// ----------------------------------------------
	void OnAction( int player, ImageLayoutLib.ACTION act, string name )
	{
		// Callback registered with the layout in Start. The close button and a cancel action both
		// stop and dispose the watcher, save global data and hide the panel.
		switch( act ){
		case ImageLayoutLib.ACTION.DECIDE:
			if( name == "close" ){
				bClose = true;
				if( watcher != null ){
					watcher.EnableRaisingEvents = false;
					watcher.Dispose();
					watcher = null;
				}
				GameManager.Instance.SaveGlobalData();
				this.gameObject.SetActive(false);
				PlaySE( SoundTable2.SE.Cancel );
            }else if( name == "lang1" ){
				// Each language button writes its index to the config language and redraws the
				// language images.
				this.selLang = 0;
				GameManager.Instance.configInfo.language = (GameManager.LANGUAGE)this.selLang;
				ChangeLangMode( this.selLang, this.activeLang );
				PlaySE( SoundTable2.SE.Select );
			}else if( name == "lang2" ){
				this.selLang = 1;
				GameManager.Instance.configInfo.language = (GameManager.LANGUAGE)this.selLang;
				ChangeLangMode( this.selLang, this.activeLang );
				PlaySE( SoundTable2.SE.Select );
			}else if( name == "lang3" ){
				this.selLang = 2;
				GameManager.Instance.configInfo.language = (GameManager.LANGUAGE)this.selLang;
				ChangeLangMode( this.selLang, this.activeLang );
				PlaySE( SoundTable2.SE.Select );
			}else if( name == "bgmup" ){
				// The up and down buttons scroll one row with the same limits as the wheel.
				if( this.topBgmIndex > 0 ){
					this.topBgmIndex--;
					this.scrollBar.SetPosition(this.topBgmIndex);
					SetBgmFolderList();
				}
			}else if( name == "bgmdown" ){
				if( this.topBgmIndex < topBgmIndexMax ){
					this.topBgmIndex++;
					this.scrollBar.SetPosition(this.topBgmIndex);
					SetBgmFolderList();
				}
			}
			else if( name == "bgmfolder" ){
                string folder = SoundTable2.Instance.GetBgmFolder();
                // Shell execute lets a folder path open in the system file browser.
                System.Diagnostics.Process.Start( new System.Diagnostics.ProcessStartInfo( folder ){ UseShellExecute = true } );
            }
            else if( name == "prev" ){
				// Previous and next wrap around: with 12 tracks, previous from 0 plays 11 and next
				// from 11 plays 0.
				int max = SoundTable2.Instance.GetTableCount();
				int no = SoundTable2.Instance.GetBGMIndex();
				no--;
				if( no < 0 ){
					no = max-1;
				}
				SoundTable2.Instance.PlayBGM( no );
				PlaySE( SoundTable2.SE.Select );
			}else if( name == "next" ){
				int max = SoundTable2.Instance.GetTableCount();
				int no = SoundTable2.Instance.GetBGMIndex();
				no++;
				if( max <= no ){
					no = 0;
				}
				SoundTable2.Instance.PlayBGM( no );
				PlaySE( SoundTable2.SE.Select );
			}else{
				// List row i maps to folder topBgmIndex + i. Clicks on rows past the end of the
				// list, or on the folder already selected, are ignored.
				for( int i=0; i<5; ++i ){
					if( name == "listbtn"+(i+1) ){
						int idx = this.topBgmIndex + i;
						if( idx < bgmFolder.Count && selFolder != idx ){
							this.selFolder = idx;
							SetBgmFolderList();
							GameManager.Instance.configInfo.bgmfolder = bgmFolder[idx];
							PlaySE( SoundTable2.SE.Select );
						}
						break;
					}
				}
			}
			break;
		case ImageLayoutLib.ACTION.CHANGESTATE:
			break;
		case ImageLayoutLib.ACTION.CANCEL:
			bClose = true;
			if( watcher != null ){
				watcher.EnableRaisingEvents = false;
				watcher.Dispose();
				watcher = null;
			}
			GameManager.Instance.SaveGlobalData();
			this.gameObject.SetActive(false);
			PlaySE( SoundTable2.SE.Cancel );
			break;
		}
	}

	/// <summary>
	/// Reuses an existing watcher and clears any drag left over from before closing. It also
	/// reloads the folder list, because folders may have changed while the panel was closed.
	/// </summary>
	public void Open()
	{
		if( watcher == null ){
			watcher = new FileSystemWatcher( SoundTable2.Instance.GetBgmFolder() );
			watcher.Created += OnUpdateFolder;
			watcher.Deleted += OnUpdateFolder;
			watcher.Changed += OnUpdateFolder;
			watcher.Renamed += OnUpdateFolder;
		}
		watcher.EnableRaisingEvents = true;
		this.gameObject.SetActive(true);
		this.bClose = false;
		this.drag = false;
		this.pushID = -1;
		InitBgmFolderList();
		SetBgmFolderList();
	}

	public bool IsClose()
	{
		return this.bClose;
	}

	/// <summary>
	/// Each language image takes ID 2 when selected, plus 1 when it equals active, giving 0 to 3;
	/// the base image takes the selected language index.
	/// </summary>
	private void ChangeLangMode( int sel, int active )
	{
		ImageLayoutLib.Object.ObjImgDic obj;
		string[] iname = { "lang1img", "lang2img", "lang3img" };
		for( int i=0; i<iname.Length; ++i ){
			obj = this.imageLayout.FindObject( iname[i] ) as ImageLayoutLib.Object.ObjImgDic;
			if( obj != null ){
				if( i == sel ){
					if( i == active ){
						obj.ChangeID(3);
					}else{
						obj.ChangeID(2);
					}
				}else{
					if( i == active ){
						obj.ChangeID(1);
					}else{
						obj.ChangeID(0);
					}
				}
			}
		}
		obj = this.imageLayout.FindObject( "base" ) as ImageLayoutLib.Object.ObjImgDic;
		if( obj != null ){
			obj.ChangeID(sel);
		}
	}

	/// <summary>
	/// Fills the five rows starting at topBgmIndex and blanks rows past the end of the list. The
	/// check mark is hidden first, then shown with its ID set to the row only when the selected
	/// folder is on screen.
	/// </summary>
	private void SetBgmFolderList()
	{
		if( this.imageLayout == null ){
			return;
		}
		ImageLayoutLib.Object.ObjImgDic imgCheck = this.imageLayout.FindObject("listcheck") as ImageLayoutLib.Object.ObjImgDic;
		imgCheck.Visible( false );
		for( int i=0; i<5; ++i ){
			int bIdx = this.topBgmIndex + i;
			if( bIdx < bgmFolder.Count ){
				bgmList[i].SetText( bgmFolder[bIdx] );
				if( bIdx == this.selFolder ){
					imgCheck.Visible( true );
					imgCheck.ChangeID( i );
				}
			}else{
				bgmList[i].SetText( string.Empty );
			}
		}
	}

	/// <summary>
	/// Reloads the folders and looks for the config's folder, falling back to the first folder when
	/// none matches. It then scrolls so the selection is in view. Example: 12 folders give
	/// topBgmIndexMax 7; selection 9 gives top 5, which puts it on the last row, and selection 11
	/// gives top 7.
	/// </summary>
	private void InitBgmFolderList()
	{
		this.bgmFolder = SoundTable2.Instance.GetBgmFolderList();
		this.selFolder = -1;
		for( int i=0; i<this.bgmFolder.Count; ++i ){
			if( this.bgmFolder[i] == GameManager.Instance.configInfo.bgmfolder ){
				this.selFolder = i;
				break;
			}
		}
		this.topBgmIndexMax = (this.bgmFolder.Count-5);
		if( this.topBgmIndexMax < 0 ){
			this.topBgmIndexMax = 0;
		}

		if( this.selFolder == -1 ){
			this.topBgmIndex = 0;
			if( this.bgmFolder.Count > 0 ){
				this.selFolder = 0;
			}
		}else{
			int toppos = this.selFolder-4;
			if( toppos < 0 ){
				toppos = 0;
			}
			this.topBgmIndex = Mathf.Min( toppos, topBgmIndexMax );
		}
		// scrollBar is null until Start has built it, and Open can reach here first.
		if( scrollBar != null ){
            this.scrollBar.SetPage(this.bgmFolder.Count - 5, 5);
            this.scrollBar.SetPosition(this.topBgmIndex);
		}
		// Forces Update to refresh the counter.
		this.bgmPlayNo = -1;
	}

    /// <summary>
    /// Scroll bar callback; the position is truncated to a row index, and the list redraws only
    /// when that index changes.
    /// </summary>
    public void OnScroll(GameObject obj, float pos) {
        if (this.topBgmIndex != (int)pos) {
            this.topBgmIndex = (int)pos;
            SetBgmFolderList();
        }
    }

	private void PlaySE( SoundTable2.SE se )
	{
		SoundTable2.Instance.PlaySE( se );
	}
}
