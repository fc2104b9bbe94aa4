/*
 * Base for info-panel rows: it stores the row's entry, an input switch and a Height that
 * subclasses set so rows can be stacked.
 */
using UnityEngine;

public	class	InfoObj : MonoBehaviour
{
	protected TreeNodeInfo.Info.InfoObj Info;
	protected bool	enableInput = true;

	public int Height { get; set; }

	public virtual void SetInfo(TreeNodeInfo.Info.InfoObj info)
	{
		Info = info;
	}

	public void EnableInput(bool enable)
	{
		enableInput = enable;
	}

	/// <summary>
	/// Sums each character's advance at the mesh's font size and style, skips glyphs the font
	/// lacks, then scales by characterSize × 0.1.
	/// </summary>
	protected float GetTextWidth(TextMesh mesh)
	{
		float w = 0f;
		foreach(char c in mesh.text) {
			CharacterInfo chinfo;
			if (mesh.font.GetCharacterInfo (c, out chinfo, mesh.fontSize, mesh.fontStyle) == true) {
				w += chinfo.advance;
			}
		}
		return (float)w * mesh.characterSize * 0.1f;		//fontSizeは関係なさそう？でもfontSizeそのままにしておかないと何もキャラがない時に0になる
	}

	private void Start()
	{
	}

	void Update()
	{
	}
}
