// Stand-in for Unity's Mesh: arrays are copied in and out, as Unity does.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		int[] _triangles = new int[0];
		Color[] _colors = new Color[0];
		Vector3 _boundsMin, _boundsMax;

		public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
		public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
		public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }
		public int vertexCount => _vertices.Length;

		public Color[] colors
		{
			get => (Color[])_colors.Clone();
			set
			{
				if (value.Length != _vertices.Length)
				{
					Debug.LogError("Mesh.colors is out of bounds: " + value.Length + " colors for " + _vertices.Length + " vertices.");
					return;
				}
				_colors = (Color[])value.Clone();
			}
		}

		public void RecalculateBounds()
		{
			_boundsMin = _boundsMax = _vertices.Length > 0 ? _vertices[0] : new Vector3();
			foreach (var v in _vertices)
			{
				_boundsMin = new Vector3(Math.Min(_boundsMin.x, v.x), Math.Min(_boundsMin.y, v.y), Math.Min(_boundsMin.z, v.z));
				_boundsMax = new Vector3(Math.Max(_boundsMax.x, v.x), Math.Max(_boundsMax.y, v.y), Math.Max(_boundsMax.z, v.z));
			}
		}
	}
}
