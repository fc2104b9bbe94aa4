/*
 * Holds one level of a tree of puzzle ids read from JSON. Each node carries an id and an optional
 * child_table, which names a subdirectory holding the child level's tree.json. MoveToChild loads a
 * child level on first use, caches it on the node and links it back through Parent, so
 * MoveToParent can walk back up. Import and Export read and write a single level to a file through
 * Crypt. Import returns an empty tree when anything fails.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

[Serializable]
public class PuzzleTree {
	public PuzzleTree()
	{

	}

	public static PuzzleTree LoadTree(string tabledir, PuzzleTree parent = null)
	{
		string path = tabledir + "/tree.json";
		TextAsset json = (TextAsset)Resources.Load(path, typeof(TextAsset));

		if (json == null) {
			return null;
		}
		
		// Parent and child are NonSerialized and currentTableDir is private without
		// SerializeField, so JsonUtility leaves them unset and they are filled in here.
		PuzzleTree tree = JsonUtility.FromJson<PuzzleTree>(json.text);
		tree.CheckChildEmpty();
		tree.Parent = parent;
		tree.currentTableDir = tabledir;
		return tree;
	}

	public static PuzzleTree Import(string tablefile)
	{
		PuzzleTree tree = null;

		try {
			string text = File.ReadAllText(tablefile);
			text = Crypt.Decrypt(text);
			tree = JsonUtility.FromJson<PuzzleTree>(text);
		}
		catch (Exception ex) {
			Debug.LogError(ex.Message);
			// On failure the returned tree is empty and its currentTableDir holds the file path,
			// not a directory.
			tree = new PuzzleTree();
			tree.dir = new List<Node>();
			tree.Parent = null;
			tree.currentTableDir = tablefile;
		}
		return tree;
	}

	public bool Export(string tablefile)
	{
		bool ans = false;

		try {
			// Only serialized fields are written, meaning ids and child_table names. Loaded child
			// trees are not written.
			string text = JsonUtility.ToJson(this);
			if (text != null) {
				text = Crypt.Encrypt(text);
				File.WriteAllText(tablefile, text);
				ans = true;
			}
		}
		catch (Exception ex) {
			Debug.LogError(ex.Message);
		}
		return ans;
	}

	[Serializable]
	class Node
	{
		[SerializeField]
		public string       id;
		[SerializeField]
		public string       child_table;
		[NonSerialized]
		public PuzzleTree   child;

		public Node()
		{
		}

		public void Reset(string _id)
		{
			id          = _id;
			child_table = null;
			child       = null;
		}
	};

	[SerializeField]
	List<Node>		dir;
	[NonSerialized]
	PuzzleTree      Parent;

	string          currentTableDir;

	public List<string> GetIDList()
	{
		List<string> ans = new List<string>();
		foreach (Node node in dir) {
			ans.Add(node.id);
		}
		return ans;
	}
	
	/// <summary>
	/// Returns null for an unknown id or for a node without a child table. Later calls return the
	/// cached child without reloading it.
	/// </summary>
	public PuzzleTree MoveToChild(string id)
	{
		Node m = FindChildNode(id);
		if (m == null) {
			return null;
		}
		if (m.child != null) {
			return m.child;
		}
		if (m.child_table != null && m.child_table != string.Empty) {
			string path = currentTableDir + "/" + m.child_table;
			m.child     = LoadTree(path, this);			
			return m.child;
		}		
		return null;
	}

	public PuzzleTree MoveToParent()
	{
		return Parent;
	}

	public int GetListCount()
	{
		return dir.Count;
	}

	/// <summary>
	/// Ids already present are ignored, so ids stay unique within one level.
	/// </summary>
	public void AddNode(string id)
	{
		if (FindChildNode(id) == null) {
			Node node = new Node();
			node.Reset(id);
			dir.Add(node);
		}
	}

	public void DeleteNode(string id)
	{
		Node node = FindChildNode(id);

		if (node != null) {
			dir.Remove(node);
		}
	}

	Node FindChildNode(string id)
	{
		foreach (Node node in dir) {
			if (node.id == id) {
				return node;
			}
		}
		return null;
	}
		
	void CheckChildEmpty()
	{
		foreach (Node node in dir) {
			if (node.child != null) {
				if (node.child.dir == null) {
					node.child = null;
				}
			}
		}
	}

	public bool IsValidParent()
	{
		// True for every level reached through MoveToChild, and false for a root from LoadTree
		// without a parent or from Import.
		return (Parent == null) ? false : true;
	}
}
