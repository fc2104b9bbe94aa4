/*
 * Separator row with a fixed Height of 42, set in Awake.
 */
using UnityEngine;

public	class	InfoObjBorder : InfoObj
{
	private void Awake()
	{
		Height = 6 * 7;
	}

	private void Start()
	{
	}

	void Update()
	{
	}
}
