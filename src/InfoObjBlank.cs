/*
 * Spacer row whose height is taken straight from the entry's size.
 */
using UnityEngine;

public	class	InfoObjBlank : InfoObj
{
	public override void SetInfo(TreeNodeInfo.Info.InfoObj info)
	{
		base.SetInfo (info);
		Height = info.size;
	}

	private void Start()
	{
	}

	void Update()
	{
	}
}
