/*
 * Builds one jigsaw piece as a textured quad and animates it. Create shapes the quad from the
 * piece rectangle and anchor, maps the main texture through the first UV set and a scaled mask
 * through the second, and adds a trigger collider. The Place setter switches scale, depth, sorting
 * layer and material between list, board and drag. Update runs three timed effects: a linear move
 * started by movePos, an emission pulse started by Docking, and a quarter-turn started by Rotate.
 * Link and AroundPiece are indexed in LINKPOS order, and LinkPiece fills both pieces' slots.
 */
using UnityEngine;
using System;

namespace Jigsaw.Piece
{
public class Model : MonoBehaviour, IComparable
{
    /// <summary>
    /// Update advances rotation progress by deltaTime * 60 / rotSpeed, so 6 gives 10 per second and
    /// a quarter turn takes 0.1 s.
    /// </summary>
    static float rotSpeed = 6;

    public enum PLACE
    {
        MAIN = 0,
        LIST,
        DRAG
    }
    /// <summary>
    /// Create reads tex_mask, parent, col_area and the first four docking entries without checks,
    /// so they must be set; a zero col_area size would divide by zero in the list scale.
    /// </summary>
    public struct CREATEPARAM
    {
        public GameObject parent;
        public Material mat;
        public Material mat_list;
        public Material mat_dock;
        public Texture2D tex_main;
        public Texture2D tex_mask;
        public Vector2 block_pos;
        public Rect piece_area;
        public Vector2 anchor;
        public Rect col_area;
        public Rect mask_area;
        public bool random_rot;
        public Vector2 listpiece_size;
        public bool[] docking;
        public Vector2 mask_scale;
    }
    /// <summary>
    /// Indices match Link, AroundPiece and enableDocking; LinkPiece pairs UP with DOWN and LEFT
    /// with RIGHT.
    /// </summary>
    public enum LINKPOS
    {
        UP = 0,
        DOWN,
        LEFT,
        RIGHT
    }

    private GameObject Obj;

    private Vector3 vBackup;
    public string PieceName;
    public int nBlockPosX { get; set; }
    public int nBlockPosY { get; set; }
    public bool bEmpty { get; set; }

    /// <summary>
    /// Duration of the current movePos in seconds; fMoveRemain counts down from it in Update.
    /// </summary>
    float fMoveTime;    //s.
    bool bMove;
    Vector3 vMoveBefore;
    Vector3 vMoveTarget;
    float fMoveRemain;
    public bool bBackup { get; set; }

    /// <summary>
    /// Last sortingOrder given by changePri, re-applied whenever Place is assigned.
    /// </summary>
    float fPri;
    PLACE _Place;
    /// <summary>
    /// Uses Obj and meshRender, which Create assigns. The x and y position is kept; only z, scale,
    /// sorting and material change.
    /// </summary>
    public PLACE Place
    {
        get { return _Place; }
        set
        {
            _Place = value;
            // LIST shrinks the piece to vListScale at z 400 with the list material; MAIN is full
            // size at z 700, and DRAG is full size at z 200, both with the main material.
            if (_Place == PLACE.LIST)
            {
                Obj.transform.localScale = vListScale;
                var l = Obj.transform.localPosition;
                l.z = 400;
                Obj.transform.localPosition = l;
                meshRender.sortingLayerName = "PZ_listpiece";
                meshRender.sortingOrder = (int)fPri;
                meshRender.material = matList;
            }
            else if (_Place == PLACE.MAIN)
            {
                Obj.transform.localScale = Vector3.one;
                var l = Obj.transform.localPosition;
                l.z = 700;
                Obj.transform.localPosition = l;
                meshRender.sortingLayerName = "PZ_mainpiece";
                meshRender.sortingOrder = (int)fPri;
                meshRender.material = matMain;
            }
            else
            {
                Obj.transform.localScale = Vector3.one;
                var l = Obj.transform.localPosition;
                l.z = 200;
                Obj.transform.localPosition = l;
                meshRender.sortingLayerName = "PZ_drag";
                meshRender.sortingOrder = (int)fPri;
                meshRender.material = matMain;
            }
        }
    }
    /// <summary>
    /// Read by RestorePos to put the piece back in its earlier place.
    /// </summary>
    public PLACE BeforePlace { get; set; }
    Vector3 vListScale;
    /// <summary>
    /// Quarter turns 0 to 3; rotCurrent holds the matching angle in degrees about -z.
    /// </summary>
    public int Rot;
    bool rotAnm;
    bool rotAnmWithPos;
    float rotCurrent;
    float rotStart;
    float rotEnd;
    float rotAnmTime;
    /// <summary>
    /// Final local position applied when a positional rotation ends; rotAnmCenter is the pivot and
    /// rotAnmStartPos the position when it began.
    /// </summary>
    Vector3 rotAnmFinishPos;
    Vector2 rotAnmCenter, rotAnmStartPos;

    MeshRenderer meshRender;

    public int currentLinkCount { get; set; }
    /// <summary>
    /// Neighbour joined on each side, set by LinkPiece.
    /// </summary>
    public Piece.Model [] Link;
    /// <summary>
    /// Expected neighbour on each side, given by SetAroundPiece; LinkPiece only links a piece found
    /// here.
    /// </summary>
    public Piece.Model [] AroundPiece;
    public bool tmpMark { get; set; }

    Material matMain;
    Material matList;
    Material matDocking;

    bool bDockingEff;
    float fDockingTime;

    bool[] enableDocking = new bool[4];

    public Vector2 vDragOffset { get; set; }
    public int nDragBlockX { get; set; }
    public int nDragBlockY { get; set; }

    /// <summary>
    /// Block the piece currently occupies; -1 until assigned, so IsRightPos is false until then.
    /// </summary>
    public int nNowBlockX { get; set; }
    public int nNowBlockY { get; set; }

    public int nClickCount { get; set; }

    public bool disp { get; set; }

    /// <summary>
    /// Returns null only when tex_main is null.
    /// </summary>
    public static Model Create(CREATEPARAM p)
    {
	if ( p.tex_main == null )
	    return null;

	// Block (3,12) gives "piece_03_12"; CompareTo sorts by this name.
	var name = string.Format("piece_{0:00}_{1:00}",(int) p.block_pos.x,(int) p.block_pos.y);
        var g = GameObject.CreatePrimitive(PrimitiveType.Quad);

        g.name = name;
        g.AddComponent<SortingLayer>();

        float tex_main_w = p.tex_main.width;
        float tex_main_h = p.tex_main.height;

	float tex_mask_w = p.tex_mask.width;
	float tex_mask_h = p.tex_mask.height;

	var o = g.AddComponent<Model>();

        o.bEmpty = false;
        o.PieceName = name;

        // Default move duration of 2/15 s, about 0.133 s, the same as movePos's default.
        o.fMoveTime = 2.0f / 15.0f;
        o.bBackup = false;

        o.nBlockPosX = (int)p.block_pos.x;
        o.nBlockPosY = (int)p.block_pos.y;

        o.Link = new Model[4];
        o.Link[0] = null;
        o.Link[1] = null;
        o.Link[2] = null;
        o.Link[3] = null;
        o.currentLinkCount = 0;
        o.tmpMark = false;

	o.AroundPiece = new Model[4];
	o.AroundPiece[0] = null;
	o.AroundPiece[1] = null;
	o.AroundPiece[2] = null;
	o.AroundPiece[3] = null;
	o.nNowBlockX = -1;
	o.nNowBlockY = -1;

        o.nClickCount = 0;

        o.matMain = p.mat;
        o.matList = p.mat_list;
        o.matDocking = p.mat_dock;
        o.bDockingEff = false;

        o.disp = true;

	o.Rot = 0;
	o.rotAnm = false;
	o.rotAnmWithPos = false;
	o.rotAnmTime = 0.0f;
	o.rotStart = 0;
	o.rotEnd = 0;
	o.rotCurrent = 0;

        for (int i = 0; i < 4; i++)
        {
            o.enableDocking[i] = p.docking[i];
        }

        o.meshRender = g.GetComponent<MeshRenderer>();
        o.meshRender.material = o.matMain;
        // This layer is replaced once Place is assigned.
        o.meshRender.sortingLayerName = "ListPiece";

        var pArea = p.piece_area;
        var a = p.anchor;

        {
            var mesh = g.GetComponent<MeshFilter>().mesh;
            var vertices = new Vector3[4];
            // The anchor sets the pivot as a fraction of size: a 100x80 area with anchor (0.5,0.5)
            // gives corners (-50,-40), (50,40), (50,-40) and (-50,40).
            vertices[0].x = -pArea.size.x * a.x;
            vertices[0].y = 0 - (pArea.size.y * a.y);
            vertices[0].z = 0;
            vertices[1].x = (pArea.size.x) - (pArea.size.x * a.x);
            vertices[1].y = (pArea.size.y) - (pArea.size.y * a.y);
            vertices[1].z = 0;
            vertices[2].x = (pArea.size.x) - (pArea.size.x * a.x);
            vertices[2].y = 0 - (pArea.size.y * a.y);
            vertices[2].z = 0;
            vertices[3].x = 0 - (pArea.size.x * a.x);
            vertices[3].y = (pArea.size.y) - (pArea.size.y * a.y);
            vertices[3].z = 0;
            mesh.vertices = vertices;

            var uvs = new Vector2[4];
            // The piece rectangle divided by the main texture size: xMin 200 on a 1000-pixel-wide
            // texture gives u 0.2.
            uvs[0].x = pArea.xMin / tex_main_w;
            uvs[0].y = pArea.yMin / tex_main_h;
            uvs[1].x = pArea.xMax / tex_main_w;
            uvs[1].y = pArea.yMax / tex_main_h;
            uvs[2].x = pArea.xMax / tex_main_w;
            uvs[2].y = pArea.yMin / tex_main_h;
            uvs[3].x = pArea.xMin / tex_main_w;
            uvs[3].y = pArea.yMax / tex_main_h;
            mesh.uv = uvs;

	    // The mask rectangle is scaled per axis, then normalised with v flipped; yMin 0 on the
	    // mask gives v 1.0.
	    var mask = p.mask_area;
	    mask.x = mask.x * p.mask_scale.x;
	    mask.width = mask.width * p.mask_scale.x;
	    mask.y = mask.y * p.mask_scale.y;
	    mask.height = mask.height * p.mask_scale.y;
            var mask_uvs = new Vector2[4];
            mask_uvs[0].x = mask.xMin / tex_mask_w;
            mask_uvs[0].y = 1.0f - (mask.yMin / tex_mask_h);
            mask_uvs[1].x = mask.xMax / tex_mask_w;
            mask_uvs[1].y = 1.0f - (mask.yMax / tex_mask_h);
            mask_uvs[2].x = mask.xMax / tex_mask_w;
            mask_uvs[2].y = 1.0f - (mask.yMin / tex_mask_h);
            mask_uvs[3].x = mask.xMin / tex_mask_w;
            mask_uvs[3].y = 1.0f - (mask.yMax / tex_mask_h);
	    mesh.uv2 = mask_uvs;

            // Bounds are centred on the origin with the scaled mask size.
            mesh.bounds = new Bounds(Vector3.zero, new Vector3(mask.size.x, mask.size.y));
            mesh.RecalculateNormals();
        }
        g.transform.parent = p.parent.transform;
        // List pieces are scaled so the collider area fits listpiece_size: 50 over a 100 collider
        // width gives 0.5.
        o.vListScale = new Vector3(p.listpiece_size.x / p.col_area.size.x,
                                   p.listpiece_size.y / p.col_area.size.y,
                                   1);
        o.fPri = 0;
        // Trigger box the size of col_area with zero depth; changePri moves its centre in z.
        var c = g.AddComponent<BoxCollider>();
        c.isTrigger = true;
        c.size = new Vector3(p.col_area.size.x,
                             p.col_area.size.y, 0);
        var m = g.GetComponent<MeshCollider>();
        if (m != null)
            m.enabled = false;


	//ローテーション
	if ( p.random_rot ) {
		// The integer Range excludes 4, so Rot is 0 to 3.
		o.Rot = UnityEngine.Random.Range( 0, 4 );
    		switch(o.Rot) {
		case 0:	o.rotCurrent = 0;	break;
		case 1:	o.rotCurrent = 90;	break;
		case 2:	o.rotCurrent = 180;	break;
		case 3:	o.rotCurrent = 270;	break;
		}
		// A positive angle about -z equals a negative angle about +z.
		g.transform.localRotation = Quaternion.AngleAxis( o.rotCurrent, new Vector3(0.0f, 0.0f, -1.0f));
	}

        // Obj is assigned last; Place, Rotate and the move methods act on it.
        o.Obj = g;
        return o;
    }

    /// <summary>
    /// A bare GameObject with no mesh, collider or materials. bEmpty makes changePri return early,
    /// and all docking flags are false, so IsEnableCombine is always false for it.
    /// </summary>
    public static Model CreateEmpty(GameObject parent)
    {
	var name = "piece_empty";
        var g = new GameObject(name);

	var o = g.AddComponent<Model>();

        o.bEmpty = true;
        o.PieceName = name;

        o.fMoveTime = 2.0f / 15.0f;
        o.bBackup = false;

        o.Link = new Model[4];
        for (int i = 0; i < 4; i++)
            o.Link[i] = null;
        o.currentLinkCount = 0;
        o.tmpMark = false;

	o.AroundPiece = new Model[4];
        for (int i = 0; i < 4; i++)
            o.AroundPiece[i] = null;
	o.nNowBlockX = -1;
	o.nNowBlockY = -1;

        o.nClickCount = 0;
        o.bDockingEff = false;
        o.disp = true;

	o.Rot = 0;
	o.rotAnm = false;
	o.rotAnmWithPos = false;
	o.rotAnmTime = 0.0f;
	o.rotStart = 0;
	o.rotEnd = 0;
	o.rotCurrent = 0;

        for (int i = 0; i < 4; i++)
        {
            o.enableDocking[i] = false;
        }

        g.transform.parent = parent.transform;
        o.Obj = g;
        return o;
    }

    /// <summary>
    /// Turns a quarter while orbiting the piece around c, ending at p; nx and ny are recorded as
    /// the new current block at once, not when the animation ends.
    /// </summary>
    public void Rotate(Vector2 c, int nx, int ny, Vector2 p)
    {
	Rot++;
	if ( Rot >= 4 )	Rot = 0;

	// Starting from rotCurrent means a call during a running turn continues from the partial
	// angle.
	rotStart = rotCurrent;
    	switch(Rot) {
	// Using 360 instead of 0 keeps the turn going forward: from Rot 3 it animates 270 to 360, and
	// the end snaps rotCurrent to 0.
	case 0:	rotEnd = 360;	break;
	case 1:	rotEnd = 90;	break;
	case 2:	rotEnd = 180;	break;
	case 3:	rotEnd = 270; break;
	}
	rotAnmTime = 0;
	rotAnm = true;
	rotAnmWithPos = true;
	rotAnmCenter = c;
	rotAnmFinishPos = new Vector3( p.x, p.y, 0 );	//アニメーション終了後には、この位置が最終位置となる
	nNowBlockX = nx;
	nNowBlockY = ny;
	// The orbit in Update rotates this start offset around rotAnmCenter.
	rotAnmStartPos = Obj.transform.localPosition;
    }
    /// <summary>
    /// Quarter turn in place; the position is not touched.
    /// </summary>
    public void Rotate()
    {
	Rot++;
	if ( Rot >= 4 )	Rot = 0;

	rotStart = rotCurrent;
    	switch(Rot) {
	case 0:	rotEnd = 360;	break;
	case 1:	rotEnd = 90;	break;
	case 2:	rotEnd = 180;	break;
	case 3:	rotEnd = 270; break;
	}
	rotAnmTime = 0;
	rotAnm = true;
	rotAnmWithPos = false;
    }
    /// <summary>
    /// Ends any turn at once: snaps to the angle for Rot and moves to the rotAnmFinishPos last
    /// stored by the positional Rotate.
    /// </summary>
    public void RotateFix()
    {
	rotAnmTime = 1;
	rotAnm = false;
	rotAnmWithPos = false;
    	switch(Rot) {
	case 0:	rotCurrent = 0;	break;
	case 1:	rotCurrent = 90;	break;
	case 2:	rotCurrent = 180;	break;
	case 3:	rotCurrent = 270; break;
	}
	Obj.transform.localRotation = Quaternion.AngleAxis( rotCurrent, new Vector3(0.0f, 0.0f, -1.0f));
	Obj.transform.localPosition = rotAnmFinishPos;
    }

    public void setPos(float x, float y)
    {
        Obj.transform.localPosition = new Vector3(x, y, 0);
    }

    /// <summary>
    /// Raises sortingOrder and lowers the collider's centre z: z 5 gives centre z 9995. fPri keeps
    /// z so the Place setter can re-apply it.
    /// </summary>
    public void changePri(int z)
    {
        if (bEmpty)
            return;
        var ren = this.gameObject.GetComponent<MeshRenderer>();
        ren.sortingOrder = z;

        var bc = this.gameObject.GetComponent<BoxCollider>();
        var tmp = bc.center;
        tmp.z = 10000 - z;
        bc.center = tmp;

        fPri = z;
    }
    /// <summary>
    /// Update interpolates from the current position to (x, y, 0) over time seconds.
    /// </summary>
    public void movePos(float x, float y, float time=2.0f / 15.0f)
    {
        vMoveBefore = Obj.transform.localPosition;
        vMoveTarget = new Vector3(x, y, 0);
        fMoveTime = fMoveRemain = time;
        bMove = true;
    }
    /// <summary>
    /// Snaps to the target only if a move is still running.
    /// </summary>
    public void stopMove()
    {
        if (bMove)
        {
            bMove = false;
            Obj.transform.localPosition = vMoveTarget;
        }
    }
    /// <summary>
    /// True while either a move or a turn animation is running.
    /// </summary>
    public bool IsMoving()
    {
        return (bMove || rotAnm);
    }

    public Vector2 getPos()
    {
        return Obj.transform.localPosition;
    }

    public void BackupPos()
    {
        vBackup = Obj.transform.localPosition;
        bBackup = true;
    }
    /// <summary>
    /// Assigning Place re-applies that place's depth, so the z from the backup is replaced.
    /// </summary>
    public void RestorePos()
    {
        Obj.transform.localPosition = vBackup;
        Place = BeforePlace;
    }

    /// <summary>
    /// For each side where m is the expected neighbour, links both pieces through opposite slots.
    /// Each piece whose slot was empty starts its docking pulse, so the result is true only when at
    /// least one new link formed.
    /// </summary>
    public bool LinkPiece(Model m)
    {
        bool res = false;
        var links = this.Link;
        var links2 = m.Link;
        if (m == AroundPiece[0])
        {
            if (links[0] == null)
                res |= Docking();
            if (links2[1] == null)
                res |= m.Docking();

            links[0] = m;
            links2[1] = this;
        }
        if (m == AroundPiece[1])
        {
            if (links[1] == null)
                res |= Docking();
            if (links2[0] == null)
                res |= m.Docking();
            links[1] = m;
            links2[0] = this;
        }
        if (m == AroundPiece[2])
        {
            if (links[2] == null)
                res |= Docking();
            if (links2[3] == null)
                res |= m.Docking();
            links[2] = m;
            links2[3] = this;
        }
        if (m == AroundPiece[3])
        {
            if (links[3] == null)
                res |= Docking();
            if (links2[2] == null)
                res |= m.Docking();
            links[3] = m;
            links2[2] = this;

        }
        return res;
    }

    /// <summary>
    /// Swaps to the docking material with emission 0 and starts the pulse timer that Update runs;
    /// always returns true.
    /// </summary>
    public bool Docking()
    {
        MeshRenderer ren = this.gameObject.GetComponent<MeshRenderer>();
        ren.material = matDocking;
        ren.material.SetFloat("_EmissionLevel", 0.0f);
        bDockingEff = true;
        fDockingTime = 0.0f;
        return true;
    }

    public void SetAroundPiece(Model up, Model down, Model left, Model right)
    {
        AroundPiece[0] = up;
        AroundPiece[1] = down;
        AroundPiece[2] = left;
        AroundPiece[3] = right;
    }
    public void GetAroundPiece(out Model up, out Model down, out Model left, out Model right)
    {
        up = AroundPiece[0];
        down = AroundPiece[1];
        left = AroundPiece[2];
        right = AroundPiece[3];
    }

    public bool IsRightPos()
    {
        if (nBlockPosX == nNowBlockX &&
            nBlockPosY == nNowBlockY)
        {
            return (true);
        }
        return (false);
    }

    /// <summary>
    /// True when any side that allows docking has no linked piece yet.
    /// </summary>
    public bool IsEnableCombine()
    {
        foreach (LINKPOS pos in Enum.GetValues(typeof(LINKPOS)))
        {
            if (enableDocking[(int)pos])
            {
                if (Link[(int)pos] == null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (bMove)
        {
            // Progress r runs from 0 to 1: with a 0.133 s move, after 0.067 s r is 0.5, halfway.
            // When time runs out the last frame lands exactly on the target.
            fMoveRemain -= Time.deltaTime;
            if (fMoveRemain <= 0)
            {
                fMoveRemain = 0;
                bMove = false;
            }

            float r = 1.0f - fMoveRemain / fMoveTime;

            float x = Mathf.Lerp(vMoveBefore.x, vMoveTarget.x, r);
            float y = Mathf.Lerp(vMoveBefore.y, vMoveTarget.y, r);
            float z = Mathf.Lerp(vMoveBefore.z, vMoveTarget.z, r);

            Obj.transform.localPosition = new Vector3(x, y, z);
        }
        if (bDockingEff)
        {
            MeshRenderer ren = this.gameObject.GetComponent<MeshRenderer>();
            fDockingTime += Time.deltaTime;
            // The pulse lasts 0.4 * 0.6666666, about 0.267 s, then the main material returns.
            if (fDockingTime >= 0.40f*0.6666666f )
            {
                ren.material = matMain;
                bDockingEff = false;
            }
            else
            {
                float t = fDockingTime / (0.40f*0.6666666f);
                // Emission rises from 0 to 1 and falls back: t 0.25 gives 0.5, t 0.5 gives 1, t
                // 0.75 gives 1.5, folded to 0.5.
                float o = Mathf.Lerp(0.0f, 2.0f, t);
                if (o > 1.0f)
                {
                    o -= 1.0f;
                    o = 1.0f - o;
                }
                ren.material.SetFloat("_EmissionLevel", o);
            }
        }
	if (rotAnm) {
		rotAnmTime += Time.deltaTime * (60.0f/rotSpeed);
		// On completion the angle snaps to the exact value for Rot, and a positional turn jumps to
		// its finish position.
		if ( rotAnmTime >= 1 ) {
			rotAnmTime = 1;
			rotAnm = false;
	    	switch(Rot) {
		case 0:	rotCurrent = 0;	break;
		case 1:	rotCurrent = 90;	break;
		case 2:	rotCurrent = 180;	break;
		case 3:	rotCurrent = 270; break;
		}
			Obj.transform.localRotation = Quaternion.AngleAxis( rotCurrent, new Vector3(0.0f, 0.0f, -1.0f));

			if ( rotAnmWithPos )
				Obj.transform.localPosition = rotAnmFinishPos;

		} else {
			float rr = Mathf.Lerp( rotStart, rotEnd, rotAnmTime );
			Quaternion q = Quaternion.AngleAxis( rr, new Vector3(0.0f, 0.0f, -1.0f));
			Obj.transform.localRotation = q;
			rotCurrent = rr;
			if ( rotAnmWithPos ) {
				// Rotates the start offset from the pivot by the angle turned so far; a quarter
				// turn moves an offset of (10,0) to (0,-10).
				rr = Mathf.Lerp( 0, rotEnd-rotStart, rotAnmTime );
				q = Quaternion.AngleAxis( rr, new Vector3(0.0f, 0.0f, -1.0f));
				Vector2 v = rotAnmStartPos;
				v -= rotAnmCenter;
				v = q * v;
				v += rotAnmCenter;
				Obj.transform.localPosition = new Vector3(v.x, v.y, Obj.transform.localPosition.z);
			}
		}
	}
    }

    #region IComparable

    /// <summary>
    /// Orders by GameObject name, so with two-digit padding block x sorts first, then y; a
    /// non-Model argument throws ArgumentException.
    /// </summary>
    public int CompareTo(object obj)
    {
        Piece.Model p = obj as Piece.Model;
        if (p == null)
            throw new ArgumentException("obj is not an Piece.Model object.");
        int p1 = this.Obj.name.CompareTo(p.Obj.name);
        return p1;
    }

    #endregion
}
}//namespace Jigsaw.Piece
