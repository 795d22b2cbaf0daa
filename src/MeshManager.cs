/*
 * Builds and updates Unity meshes made of flat quads in the z = 0 plane: single quads, batches of
 * quads described by rectangles, and grids that split one quad into cells of 4, 6 or 12 vertices.
 * Each quad's vertices go in the order top-right, top-left, bottom-right, bottom-left, and the UV,
 * color and triangle setters assume both that order and that vertex count. The Create methods make
 * a new Mesh, name it, set vertices, UVs, colors and triangles in that order, then recompute
 * normals. The Fast setters instead rewrite arrays the mesh already holds, so they need a mesh of
 * the same vertex count; ModifyMeshes checks that before using them.
 */
using UnityEngine;
using System;

public class MeshManager
{
	
	#region fields
	/// <summary>
	/// Corners of a 1×1 quad centred on the origin, in the top-right, top-left, bottom-right,
	/// bottom-left order used by every vertex setter here.
	/// </summary>
	public static readonly Vector3 MeshPoint01 = new Vector3(0.5f, 0.5f, 0f);
	public static readonly Vector3 MeshPoint02 = new Vector3(-0.5f, 0.5f, 0f);
	public static readonly Vector3 MeshPoint03 = new Vector3(0.5f, -0.5f, 0f);
	public static readonly Vector3 MeshPoint04 = new Vector3(-0.5f, -0.5f, 0f);
	
	/// <summary>
	/// Texture corners in the same order as the mesh corners, so each corner of a quad shows the
	/// matching corner of the texture.
	/// </summary>
	public static readonly Vector2 UVPoint01 = new Vector2(1f, 1f);
	public static readonly Vector2 UVPoint02 = new Vector2(0f, 1f);
	public static readonly Vector2 UVPoint03 = new Vector2(1f, 0f);
	public static readonly Vector2 UVPoint04 = new Vector2(0f, 0f);
	
	/// <summary>
	/// The whole texture on one quad; SetDefaultUV hands this shared array to the mesh.
	/// </summary>
	public static readonly Vector2[] DefaultUV = new Vector2[] { UVPoint01, UVPoint02, UVPoint03, UVPoint04 };
	public static readonly Color PlainColor = new Color(1, 1, 1, 1);
	/// <summary>
	/// Opaque white for each of the four corners of a single quad.
	/// </summary>
	public static readonly Color[] DefaultColors = new Color[] { PlainColor, PlainColor, PlainColor, PlainColor };
	/// <summary>
	/// Two triangles that share the diagonal between vertex 1 (top-left) and vertex 2
	/// (bottom-right), which together cover the quad; both wind the same way.
	/// </summary>
	public static readonly int[] BasicTriangles = new int[] {2, 1, 0, 1, 2, 3};
	#endregion	
	
	#region enums
	/// <summary>
	/// Picks the edge that SetScaledUnitMesh pins to the full quad's edge when the quad is trimmed
	/// by the l and r fractions.
	/// </summary>
	public enum RatioAlignmentH
	{
		Left = 0, 
		Center,
		Right
	}
	
	/// <summary>
	/// Vertical counterpart of RatioAlignmentH, used with the t and b fractions.
	/// </summary>
	public enum RatioAlignmentV
	{
		Top = 0,
		Middle,
		Bottom
	}
	#endregion
	
	#region static methods
	/// <summary>
	/// A 1×1 quad centred on the origin.
	/// </summary>
	public static Mesh CreateUnitMesh()
	{
		return CreateUnitMesh(1.0f, 1.0f);
	}

    public static Mesh CreateUnitMesh(Vector3[] forMesh)
    {
        return CreateUnitMesh(forMesh, 1.0f, 1.0f);
    }

    /// <summary>
    /// Vertices are set first because the UV and color arrays that follow hold four entries and
    /// must match the mesh's vertex count.
    /// </summary>
    public static Mesh CreateUnitMesh(float scaleX, float scaleY)
    {
        Mesh mesh = new Mesh();
        // Gives each mesh a name made from LocalRandom.Instance.Next() printed as eight uppercase
        // hex digits.
        mesh.name = string.Format("Mesh_{0:X8}", LocalRandom.Instance.Next());

        SetScaledUnitMesh(mesh, scaleX, scaleY);
        SetDefaultUV(mesh);

        SetDefaultColor(mesh);
        
        // Triangles come after the vertices because their indices 0 to 3 must refer to vertices
        // the mesh already has.
        mesh.triangles = BasicTriangles;

        mesh.RecalculateNormals();

        return mesh;
    }

    /// <summary>
    /// The vertices are written into forMesh and the mesh is then given that array, so the caller
    /// must pass an array of at least four elements.
    /// </summary>
    public static Mesh CreateUnitMesh(Vector3[] forMesh, float scaleX, float scaleY)
    {
        Mesh mesh = new Mesh();
        mesh.name = string.Format("Mesh_{0:X8}", LocalRandom.Instance.Next());

        SetScaledUnitMesh(mesh, forMesh, scaleX, scaleY);
        SetDefaultUV(mesh);

        SetDefaultColor(mesh);

        mesh.triangles = BasicTriangles;

        mesh.RecalculateNormals();

        return mesh;
    }

    /// <summary>
    /// Builds a quad trimmed by the l, r, t, b fractions and moved by the alignments;
    /// SetScaledUnitMesh overload with the same parameters describes the geometry.
    /// </summary>
    public static Mesh CreateUnitMesh(Vector3[] forMesh, float scaleX, float scaleY, 
                                      float l, float r, float t, float b, 
                                      RatioAlignmentH rah, RatioAlignmentV rav)
    {
        Mesh mesh = new Mesh();
        mesh.name = string.Format("Mesh_{0:X8}", LocalRandom.Instance.Next());

        SetScaledUnitMesh(mesh, forMesh, scaleX, scaleY, l, r, t, b, rah, rav);
        SetDefaultUV(mesh);

        SetDefaultColor(mesh);
        
        mesh.triangles = BasicTriangles;

        mesh.RecalculateNormals();

        return mesh;
    }
    
    /// <summary>
    /// Builds count quads of 1×1 in a diamond ring layout around the origin, each showing the whole
    /// texture in white.
    /// </summary>
    public static Mesh CreateUnitMeshes(int count)
    {
    	// Caps the mesh at 65000 vertices, which is 16250 quads of four vertices each.
    	if(count*4 > 65000)
    		count = 16250;
    		
    	Mesh mesh = new Mesh();
        mesh.name = string.Format("Mesh_{0:X8}", LocalRandom.Instance.Next());
    
    	SetScaledUnitMesh(mesh, 1f, 1f, count);
        // With w = h = 1 and a rect of (0, 0, 1, 1), the UVs come out as left 0, right 1, bottom 1
        // - 1/1 = 0 and top 1, which is the whole texture.
        SetUV(mesh, 1f, 1f, 0, 0, 1f, 1f, count);
        SetMeshColor(mesh, new Color(1,1,1,1), count);
        SetUnitTriangles(mesh, count);
    
    	mesh.RecalculateNormals();
        return mesh;
    }
    
    /// <summary>
    /// Builds one mesh holding one quad per rectangle, with vertex positions from polygons, UVs
    /// from textureUVs and one color per quad.
    /// </summary>
    public static Mesh CreateMeshes(int polygonsCount, Rect[] polygons, Rect[] textureUVs, Color[] colors)
    {
    	if(polygonsCount*4 > 65000)
    		polygonsCount = 16250;
    		
    	Mesh mesh = new Mesh();
        mesh.name = string.Format("Mesh_{0:X8}", LocalRandom.Instance.Next());

        // Quads past the end of polygons or textureUVs get a unit quad or the whole texture;
        // colors must hold at least polygonsCount entries.
        SetMeshVerices(mesh, polygonsCount, polygons);
        SetUV(mesh, polygonsCount, textureUVs);
        SetMeshColor(mesh, polygonsCount, colors);
        SetUnitTriangles(mesh, polygonsCount);
    
    	mesh.RecalculateNormals();
        return mesh;
    }
    
    /// <summary>
    /// Reuses m when its vertex count still fits polygonsCount quads and only rewrites positions,
    /// UVs and colors; otherwise it destroys m and returns a new mesh.
    /// </summary>
    public static Mesh ModifyMeshes(Mesh m, int polygonsCount, Rect[] polygons, Rect[] textureUVs, Color[] colors)
    {
    	// The 16250 cap is applied only inside CreateMeshes, so a count above it never matches the
    	// capped vertex count and each such call builds a new mesh.
    	if(m == null || m.vertexCount != polygonsCount*4)
    	{
    		LocalMono.DestroySafety(m);
    		return CreateMeshes(polygonsCount, polygons, textureUVs, colors);
    	}
    		
		// Triangles are left alone here: the vertex count is unchanged, so the index list built by
		// SetUnitTriangles still fits.
		SetMeshVericesFast(m, polygonsCount, polygons);
        SetUVFast(m, polygonsCount, textureUVs);
        SetMeshColorFast(m, polygonsCount, colors);
    
    	m.RecalculateNormals();
    	// Only the vertices change on this path and the triangles are not set again, so the bounds
    	// are recomputed here.
    	m.RecalculateBounds();
        return m;
    }
	
	/// <summary>
	/// Returns an array of length resize, keeping the leading elements of src and filling any new
	/// tail with initial.
	/// </summary>
	public static T[] Resize<T>(T[] src, int resize, T initial) where T : struct
    {
	    // A negative size counts as zero.
	    if (resize < 0)
	        resize = 0;
	
	    // With no source, every element keeps its default value; initial is not used here.
	    if (src == null)
	        return new T[resize];
	
	    int len = src.Length;
	    // When the length already matches, the same array instance comes back and no copy is made.
	    if (len == resize)
	        return src;
	    
	    T[] dst = new T[resize];
	
	    // Example: src of length 3 and resize 5 gives [s0, s1, s2, initial, initial]; resize 2
	    // gives [s0, s1].
	    Array.Copy(src, dst, Mathf.Min(len, resize));
	    if (resize > len)
	    {
	        for (int k = len; k < resize; ++k)
	            dst[k] = initial;
	    }
	    return dst;
    }
    
    /// <summary>
    /// Builds triangles for count quads of four vertices each, shifting the BasicTriangles pattern
    /// by four per quad; for quad 1 this gives 6, 5, 4, 5, 6, 7.
    /// </summary>
    public static void SetUnitTriangles(Mesh m, int count)
    {
    	if(count < 0)
    		count = 0;
    		
    	int[] triangles = new int[6 * count];
    	int[] indices = new int[] {2, 1, 0, 1, 2, 3};
    	
    	for(int i = 0; i < count; ++i)
    	{
    		int offset = i*6;
    		
    		int vertOffset = 4*i;
    		
    		triangles[offset + 0] = indices[0]+vertOffset;
    		triangles[offset + 1] = indices[1]+vertOffset;
    		triangles[offset + 2] = indices[2]+vertOffset;
    		
    		triangles[offset + 3] = indices[3]+vertOffset;
    		triangles[offset + 4] = indices[4]+vertOffset;
    		triangles[offset + 5] = indices[5]+vertOffset;
    	}
    	
    	m.triangles = triangles;
    }
    
    /// <summary>
    /// Builds triangles for cells of six vertices, where vertices 4 and 5 repeat the positions of 1
    /// and 2, so the two triangles use no index in common.
    /// </summary>
    public static void SetUnitTrianglesFor6(Mesh m, int count)
    {
    	if(count < 0)
    		count = 0;
    		
    	int[] triangles = new int[6 * count];
    	// The first triangle is 2, 1, 0 as in BasicTriangles; the second uses 4 and 5 in place of
    	// 1 and 2. For cell 1 this gives 8, 7, 6, 10, 11, 9.
    	int[] indices = new int[] {2, 1, 0, 4, 5, 3};
    	
    	for(int i = 0; i < count; ++i)
    	{
    		int offset = i*6;
    		
    		int vertOffset = 6*i;
    		
    		triangles[offset + 0] = indices[0]+vertOffset;
    		triangles[offset + 1] = indices[1]+vertOffset;
    		triangles[offset + 2] = indices[2]+vertOffset;
    		
    		triangles[offset + 3] = indices[3]+vertOffset;
    		triangles[offset + 4] = indices[4]+vertOffset;
    		triangles[offset + 5] = indices[5]+vertOffset;
    	}
    	
    	m.triangles = triangles;
    }
    
    /// <summary>
    /// Builds four triangles per cell of twelve vertices, in the layout written by
    /// SetResolvedUnitMeshFor5 and SetResolvedUVFor5.
    /// </summary>
    public static void SetUnitTrianglesFor5(Mesh m, int count)
    {
    	if(count < 0)
    		count = 0;
    		
    	int[] triangles = new int[12 * count];
    	// The triangles are top (top-left, top-right, centre), right (top-right, bottom-right,
    	// centre), bottom (bottom-right, bottom-left, centre) and left (bottom-left, top-left,
    	// centre); each of the twelve indices is used once.
    	int[] indices = new int[] {1,0,4, 5,2,6, 7,3,8, 9,10,11};
    	
    	for(int i = 0; i < count; ++i)
    	{
    		int offset = i*12;
    		
    		int vertOffset = 12*i;
    		
    		triangles[offset + 0] = indices[0]+vertOffset;
    		triangles[offset + 1] = indices[1]+vertOffset;
    		triangles[offset + 2] = indices[2]+vertOffset;
    		
    		triangles[offset + 3] = indices[3]+vertOffset;
    		triangles[offset + 4] = indices[4]+vertOffset;
    		triangles[offset + 5] = indices[5]+vertOffset;
    		
    		triangles[offset + 6] = indices[6]+vertOffset;
    		triangles[offset + 7] = indices[7]+vertOffset;
    		triangles[offset + 8] = indices[8]+vertOffset;
    		
    		triangles[offset + 9] = indices[9]+vertOffset;
    		triangles[offset + 10] = indices[10]+vertOffset;
    		triangles[offset + 11] = indices[11]+vertOffset;
    	}
    	
    	m.triangles = triangles;
    }
    
    /// <summary>
    /// Fits a mesh of exactly four vertices.
    /// </summary>
    public static void SetDefaultColor(Mesh m)
    {
    	m.colors = DefaultColors;
    }
    
    /// <summary>
    /// Writes the first four entries of forColors and gives the whole array to the mesh, so the
    /// array needs at least four entries and a length equal to the vertex count.
    /// </summary>
    public static void SetMeshColor(Mesh m, Color[] forColors, Color plainColor)
    {
    	forColors[0] = plainColor;
    	forColors[1] = plainColor;
    	forColors[2] = plainColor;
    	forColors[3] = plainColor;
    	
    	m.colors = forColors;
    }
    
    public static void SetMeshColor(Mesh m, Color plainColor)
    {
    	m.colors = new Color[] { plainColor, plainColor, plainColor, plainColor };
    }
    
    /// <summary>
    /// One color on each of the 4 × count vertices, matching quads built four vertices at a time.
    /// </summary>
    public static void SetMeshColor(Mesh m, Color plainColor, int count)
    {
    	Color[] colors = new Color[4 * count];
    	for(int i = 0; i < colors.Length; ++i)
    	{
    		colors[i] = plainColor;
    	}
    	
    	m.colors = colors;
    }
    
    /// <summary>
    /// Twelve entries per cell, matching the SetResolvedUnitMeshFor5 layout.
    /// </summary>
    public static void SetMeshColorFor5(Mesh m, Color plainColor, int count)
    {
    	Color[] colors = new Color[12 * count];
    	for(int i = 0; i < colors.Length; ++i)
    	{
    		colors[i] = plainColor;
    	}
    	
    	m.colors = colors;
    }
    
    /// <summary>
    /// Six entries per cell, matching the SetResolvedUnitMeshFor6 layout.
    /// </summary>
    public static void SetMeshColorFor6(Mesh m, Color plainColor, int count)
    {
    	Color[] colors = new Color[6 * count];
    	for(int i = 0; i < colors.Length; ++i)
    	{
    		colors[i] = plainColor;
    	}
    	
    	m.colors = colors;
    }
    
    /// <summary>
    /// Repeats colors[i] on the four vertices of quad i, so each quad is one flat color.
    /// </summary>
    public static void SetMeshColor(Mesh m, int count, Color[] colors)
    {
    	if(count < 0)
    		count = 0;
    
    	Color[] meshColors = new Color[4 * count];
    	
    	for(int i = 0; i < count; ++i)
    	{
        	int offset = i * 4;
        	
        	meshColors[offset] = colors[i];
        	meshColors[offset+1] = colors[i];
        	meshColors[offset+2] = colors[i];
        	meshColors[offset+3] = colors[i];
    	}
    	
    	m.colors = meshColors;
    }
    
    /// <summary>
    /// Writes the same per-quad colors as SetMeshColor into the color array the mesh already has;
    /// the mesh must already hold at least 4 × count colors, as after CreateMeshes.
    /// </summary>
    public static void SetMeshColorFast(Mesh m, int count, Color[] colors)
    {
    	// The read array is changed and then assigned back, and that assignment is what puts the
    	// new colors on the mesh.
    	Color[] meshColors = m.colors;
    	
    	for(int i = 0; i < count; ++i)
    	{
        	int offset = i * 4;
        	
        	meshColors[offset] = colors[i];
        	meshColors[offset+1] = colors[i];
        	meshColors[offset+2] = colors[i];
        	meshColors[offset+3] = colors[i];
    	}
    	
    	m.colors = meshColors;
    }
    
    /// <summary>
    /// Fits a mesh of exactly four vertices.
    /// </summary>
    public static void SetDefaultUV(Mesh m)
    {
        m.uv = DefaultUV;
    }

    /// <summary>
    /// Maps a pixel rectangle of a w×h texture, measured from its top-left corner, onto a
    /// four-vertex quad, optionally mirrored. The result is written into forUV, and nothing changes
    /// when forUV is null or has fewer than four entries.
    /// </summary>
    public static void SetUV(Mesh m, Vector2[] forUV, float w, float h, 
                             float textureLeft, float textureTop,
                             float textureWidth, float textureHeight, bool flipH, bool flipV)
    {
        if (forUV == null)
        	return;
        
        if (forUV.Length < 4)
			return;
		
		// A negative size turns on the mirror for that axis and uses the absolute size, so the
		// rectangle still runs right from textureLeft and down from textureTop.
		if (textureWidth < 0)
		{
			textureWidth = -textureWidth;
			flipH = !flipH;
		}
		
		if (textureHeight < 0)
		{
			textureHeight = -textureHeight;
			flipV = !flipV;
		}
		
		// V is flipped because pixel rows count down from the top. Example: w = 256, h = 128, rect
		// (64, 32, 32, 16) gives left 0.25, right 0.375, bottom 1 - 48/128 = 0.625 and top 1 -
		// 32/128 = 0.75.
		float uvLeft = textureLeft / w;
		float uvRight = (textureLeft + textureWidth) / w;
		float uvBottom = 1.0f - (textureTop + textureHeight) / h;
		float uvTop = 1.0f - textureTop / h;
		
		// Mirroring swaps the edges so the texture appears reversed on the same quad.
		if (flipH)
		{
			float swap = uvRight;
			uvRight = uvLeft;
			uvLeft = swap;
		}
		
		if (flipV)
		{
			float swap = uvBottom;
			uvBottom = uvTop;
			uvTop = swap;			
		}

		// 1, 1      0,  1
		// 1, 0      0,  0
		forUV[0].Set(uvRight, uvTop);
		forUV[1].Set(uvLeft,  uvTop);
		forUV[2].Set(uvRight, uvBottom);
		forUV[3].Set(uvLeft,  uvBottom);

        m.uv = forUV;
    }
    
    /// <summary>
    /// Puts the same value (val, val) on all four corners of the second UV channel, so that channel
    /// carries one value for the whole quad.
    /// </summary>
    public static void SetUV2(Mesh m, Vector2[] forUV, float val)
    {
        if (forUV == null)
        	return;
        
        if (forUV.Length < 4)
			return;
    
		// 1, 1      0,  1
		// 1, 0      0,  0
		forUV[0].Set(val, val);
		forUV[1].Set(val, val);
		forUV[2].Set(val, val);
		forUV[3].Set(val, val);

        m.uv2 = forUV;
    }

    /// <summary>
    /// Same mapping and mirroring as the forUV overload, but into a new four-entry array.
    /// </summary>
    public static void SetUV(Mesh m, float w, float h, 
                             float textureLeft, float textureTop,
                             float textureWidth, float textureHeight, bool flipH, bool flipV)
    {
		if (textureWidth < 0)
		{
			textureWidth = -textureWidth;
			flipH = !flipH;
		}
		
		if (textureHeight < 0)
		{
			textureHeight = -textureHeight;
			flipV = !flipV;
		}
		
		float uvLeft = textureLeft / w;
		float uvRight = (textureLeft + textureWidth) / w;
		float uvBottom = 1.0f - (textureTop + textureHeight) / h;
		float uvTop = 1.0f - textureTop / h;
		
		if (flipH)
		{
			float swap = uvRight;
			uvRight = uvLeft;
			uvLeft = swap;
		}
		
		if (flipV)
		{
			float swap = uvBottom;
			uvBottom = uvTop;
			uvTop = swap;			
		}

		// 1, 1      0,  1
		// 1, 0      0,  0
		m.uv = new Vector2[] { new Vector2(uvRight, uvTop),
							   new Vector2(uvLeft,  uvTop),
							   new Vector2(uvRight, uvBottom),
							   new Vector2(uvLeft,  uvBottom) };
    }

    /// <summary>
    /// Unlike the overloads with flip flags, a negative size is used as is. With w = 256, left 64
    /// and width -32, right becomes 32/256 = 0.125, left of 0.25, so the rectangle runs leftward
    /// and shows mirrored.
    /// </summary>
    public static void SetUV(Mesh m, float w, float h, 
                             float textureLeft, float textureTop,
                             float textureWidth, float textureHeight)
    {
		float uvLeft = textureLeft / w;
		float uvRight = (textureLeft + textureWidth) / w;
		float uvBottom = 1.0f - (textureTop + textureHeight) / h;
		float uvTop = 1.0f - textureTop / h;

		// 1, 1      0,  1
		// 1, 0      0,  0
		m.uv = new Vector2[] { new Vector2(uvRight, uvTop),
							   new Vector2(uvLeft,  uvTop),
							   new Vector2(uvRight, uvBottom),
							   new Vector2(uvLeft,  uvBottom) };
    }


    /// <summary>
    /// Writes into forUV with no null or length check, so the array must hold at least four
    /// entries.
    /// </summary>
    public static void SetUV(Mesh m, Vector2[] forUV, float w, float h, 
                             float textureLeft, float textureTop,
                             float textureWidth, float textureHeight)
    {
		float uvLeft = textureLeft / w;
		float uvRight = (textureLeft + textureWidth) / w;
		float uvBottom = 1.0f - (textureTop + textureHeight) / h;
		float uvTop = 1.0f - textureTop / h;
		
		// 1, 1      0,  1
		// 1, 0      0,  0
		forUV[0].Set(uvRight, uvTop);
		forUV[1].Set(uvLeft,  uvTop);
		forUV[2].Set(uvRight, uvBottom);
		forUV[3].Set(uvLeft,  uvBottom);

        m.uv = forUV;
    }
    
    /// <summary>
    /// Repeats one rectangle's UVs on each of count quads, matching meshes built four vertices per
    /// quad.
    /// </summary>
    public static void SetUV(Mesh m, float w, float h, 
                             float textureLeft, float textureTop,
                             float textureWidth, float textureHeight,
                             int count)
    {
		float uvLeft = textureLeft / w;
		float uvRight = (textureLeft + textureWidth) / w;
		float uvBottom = 1.0f - (textureTop + textureHeight) / h;
		float uvTop = 1.0f - textureTop / h;

		// 1, 1      0,  1
		// 1, 0      0,  0
		Vector2[] uvs = new Vector2[count*4];
		
		for(int i = 0; i < count; ++i)
		{
			int offset = i * 4;
			
			uvs[offset] = new Vector2(uvRight, uvTop);
			uvs[offset+1] = new Vector2(uvLeft,  uvTop);
			uvs[offset+2] = new Vector2(uvRight, uvBottom);
			uvs[offset+3] = new Vector2(uvLeft,  uvBottom);
		}
		
		m.uv = uvs;
    }
    
    
    /// <summary>
    /// Splits one texture rectangle into splitWidth × splitHeight cells and gives cell k + j ×
    /// splitWidth its own part, matching the cell order of SetResolvedUnitMesh.
    /// </summary>
    public static void SetResolvedUV(Mesh m, float w, float h, 
                                     float textureLeft, float textureTop,
                                     float textureWidth, float textureHeight,
                                     int splitWidth, int splitHeight)
    {
    	Vector2[] uvs = new Vector2[splitWidth * splitHeight * 4];
    	
    	float height = textureHeight/splitHeight;
    	float width = textureWidth/splitWidth;
    	
    	for(int k = 0; k < splitWidth; ++k)
    	{
    		for(int j = 0; j < splitHeight; ++j)
    		{
    			// Column k counts from the left and row j from the bottom of the rectangle.
    			int idx = k+j*splitWidth;
    			
                float uvLeft = (textureLeft+k*width) / w;
                float uvRight = (textureLeft + (k+1)*width) / w;
                // Row j = 0 takes the bottom strip. Example: a 256×256 texture, full rect, 2×2
                // split, cell k = 1, j = 0 gives u 0.5 to 1 and v 0 to 0.5, the bottom-right
                // quarter.
                float uvBottom = 1.0f - (textureTop + textureHeight - j*height) / h;
                float uvTop = 1.0f - (textureTop + textureHeight - (j+1)*height) / h;

                // 1, 1      0,  1
                // 1, 0      0,  0
                int offset = idx * 4;
                
                uvs[offset] = new Vector2(uvRight, uvTop);
                uvs[offset+1] = new Vector2(uvLeft,  uvTop);
                uvs[offset+2] = new Vector2(uvRight, uvBottom);
                uvs[offset+3] = new Vector2(uvLeft,  uvBottom);
    		}
    	}

        m.uv = uvs;
    }
    
    /// <summary>
    /// Same cells as SetResolvedUV with six UVs each, matching SetResolvedUnitMeshFor6.
    /// </summary>
    public static void SetResolvedUVFor6(Mesh m, float w, float h, 
                                         float textureLeft, float textureTop,
                                         float textureWidth, float textureHeight,
                                         int splitWidth, int splitHeight)
    {
    	Vector2[] uvs = new Vector2[splitWidth * splitHeight * 6];
    	
    	float height = textureHeight/splitHeight;
    	float width = textureWidth/splitWidth;
    	
    	for(int k = 0; k < splitWidth; ++k)
    	{
    		for(int j = 0; j < splitHeight; ++j)
    		{
    			int idx = k+j*splitWidth;
    			
                float uvLeft = (textureLeft+k*width) / w;
                float uvRight = (textureLeft + (k+1)*width) / w;
                float uvBottom = 1.0f - (textureTop + textureHeight - j*height) / h;
                float uvTop = 1.0f - (textureTop + textureHeight - (j+1)*height) / h;

                // 1, 1      0,  1
                // 1, 0      0,  0
                int offset = idx * 6;

                uvs[offset].Set(uvRight, uvTop);
                uvs[offset+1].Set(uvLeft,  uvTop);
                uvs[offset+2].Set(uvRight, uvBottom);
                uvs[offset+3].Set(uvLeft,  uvBottom);
                
                // Entries 4 and 5 repeat the top-left and bottom-right UVs, as the vertex layout
                // repeats those corners.
                uvs[offset+4] = uvs[offset+1];
                uvs[offset+5] = uvs[offset+2];
    		}
    	}

        m.uv = uvs;
    }
    
    /// <summary>
    /// Same cells with twelve UVs each, matching the vertex order of SetResolvedUnitMeshFor5 and
    /// the triangles of SetUnitTrianglesFor5.
    /// </summary>
    public static void SetResolvedUVFor5(Mesh m, float w, float h, 
                                         float textureLeft, float textureTop,
                                         float textureWidth, float textureHeight,
                                         int splitWidth, int splitHeight)
    {
		float uvLeft = textureLeft / w;
		float uvRight = (textureLeft + textureWidth) / w;
		float uvBottom = 1.0f - (textureTop + textureHeight) / h;
		float uvTop = 1.0f - textureTop / h;
		// The rectangle is first converted to UV bounds and then divided there, with row j counted
		// up from uvBottom; this gives the same cells as dividing in pixels.
		float width = (uvRight - uvLeft)/splitWidth;
		float height = (uvTop - uvBottom)/splitHeight;
		
    	Vector2[] uvs = new Vector2[splitWidth * splitHeight * 12];
    	
    	for(int k = 0; k < splitWidth; ++k)
    	{
    		for(int j = 0; j < splitHeight; ++j)
    		{
    			int idx = k+j*splitWidth;
    			
    			float currUVLeft = uvLeft + width*k;
    			float currUVRight = uvLeft + width*(k+1);
    			
    			float currUVBottom = uvBottom + height*j;
    			float currUVTop = uvBottom + height*(j+1);
    			
    			float centerLeft = (currUVLeft+currUVRight)/2;
    			float centerBottom = (currUVBottom+currUVTop)/2;

                // 1, 1      0,  1
                // 1, 0      0,  0
                int offset = idx * 12;

                uvs[offset].Set(currUVRight, currUVTop);
                uvs[offset+1].Set(currUVLeft,  currUVTop);
                uvs[offset+2].Set(currUVRight, currUVBottom);
                uvs[offset+3].Set(currUVLeft,  currUVBottom);
                uvs[offset+4].Set(centerLeft,  centerBottom);
                
                // Entries 5 to 11 copy corners and the centre in the same order as
                // SetResolvedUnitMeshFor5, so each of the four triangles gets its own copies.
                uvs[offset+5] = uvs[offset];
                uvs[offset+6] = uvs[offset+4];
                uvs[offset+7] = uvs[offset+2];
                uvs[offset+8] = uvs[offset+4];
                uvs[offset+9] = uvs[offset+3];
                uvs[offset+10] = uvs[offset+1];
                uvs[offset+11] = uvs[offset+4];
    		}
    	}

        m.uv = uvs;
    }
    
    /// <summary>
    /// Gives quad i the UVs of uvs[i], whose x is already in 0–1 units and whose y counts down from
    /// the top of the texture.
    /// </summary>
    public static void SetUV(Mesh m, int count, Rect[] uvs)
    {
    	if(count < 0)
    		count = 0;
    	
    	float uvLeft = 0;
		float uvRight = 1.0f;
		float uvBottom = 0;
		float uvTop = 1.0f;

		// 1, 1      0,  1
		// 1, 0      0,  0
		
		Vector2[] newTmp = new Vector2[] { new Vector2(uvRight, uvTop),
							   			   new Vector2(uvLeft,  uvTop),
							   			   new Vector2(uvRight, uvBottom),
							   			   new Vector2(uvLeft,  uvBottom) };
		
		Func<int, Vector2[]> rectSelector = delegate(int idx)
		{
			// Quads past the end of the array show the whole texture.
			if(idx >= uvs.Length) return newTmp; 
			
			Rect it = uvs[idx];
			// Example: Rect(0.5, 0, 0.5, 0.25) gives top-right (1, 1), top-left (0.5, 1),
			// bottom-right (1, 0.75) and bottom-left (0.5, 0.75), the right half of the top strip.
			return new Vector2[] { new Vector2(it.xMax, 1-it.yMin),
							   	   new Vector2(it.xMin,  1-it.yMin),
							   	   new Vector2(it.xMax, 1-it.yMax),
							   	   new Vector2(it.xMin,  1-it.yMax) };
		};
		
		Vector2[] tmp = new Vector2[count*4];
		
		for(int i = 0; i < count; ++i)
		{
			int offset = i * 4;
			
			Vector2[] newUV = rectSelector(i);
			tmp[offset] = newUV[0];
			tmp[offset+1] = newUV[1];
			tmp[offset+2] = newUV[2];
			tmp[offset+3] = newUV[3];
		}
		
		m.uv = tmp;
    }
    
    /// <summary>
    /// Same per-quad mapping as SetUV with rects, written into the UV array the mesh already has.
    /// </summary>
    public static void SetUVFast(Mesh m, int count, Rect[] uvs)
    {
    	float uvLeft = 0;
		float uvRight = 1.0f;
		float uvBottom = 0;
		float uvTop = 1.0f;

		// 1, 1      0,  1
		// 1, 0      0,  0
		
		Vector2[] newTmp = new Vector2[] { new Vector2(uvRight, uvTop),
							   			   new Vector2(uvLeft,  uvTop),
							   			   new Vector2(uvRight, uvBottom),
							   			   new Vector2(uvLeft,  uvBottom) };
		
		Func<int, Vector2[]> rectSelector = delegate(int idx)
		{
			if(idx >= uvs.Length) return newTmp; 
			
			Rect it = uvs[idx];
			return new Vector2[] { new Vector2(it.xMax, 1-it.yMin),
							   	   new Vector2(it.xMin,  1-it.yMin),
							   	   new Vector2(it.xMax, 1-it.yMax),
							   	   new Vector2(it.xMin,  1-it.yMax) };
		};
		
		// The mesh must already hold at least 4 × count UVs; the changed array only takes effect
		// once it is assigned back below.
		Vector2[] tmp = m.uv;
		for(int i = 0; i < count; ++i)
		{
			int offset = i * 4;
			
			Vector2[] newUV = rectSelector(i);
			tmp[offset] = newUV[0];
			tmp[offset+1] = newUV[1];
			tmp[offset+2] = newUV[2];
			tmp[offset+3] = newUV[3];
		}
		
		m.uv = tmp;
    }
    
    
    
    /// <summary>
    /// A quad of scaleX × ScaleY centred on the origin.
    /// </summary>
    public static void SetScaledUnitMesh(Mesh m, float scaleX, float ScaleY)
    {
        float halfWidth = 0.5f * scaleX;
        float halfHeight = 0.5f * ScaleY;

        m.vertices = new Vector3[] { new Vector3(halfWidth, halfHeight, 0),
                                     new Vector3(-halfWidth, halfHeight, 0),
                                     new Vector3(halfWidth, -halfHeight, 0),
                                     new Vector3(-halfWidth, -halfHeight, 0) };
    }

    /// <summary>
    /// Same quad, written into forMesh and given to the mesh; a null or shorter array leaves the
    /// mesh untouched.
    /// </summary>
    public static void SetScaledUnitMesh(Mesh m, Vector3[] forMesh, float scaleX, float ScaleY)
    {
        if (forMesh == null)
        	return;
        
        if (forMesh.Length < 4)
			return;
		
        float halfWidth = 0.5f * scaleX;
        float halfHeight = 0.5f * ScaleY;

        forMesh[0].Set(halfWidth, halfHeight, 0);
        forMesh[1].Set(-halfWidth, halfHeight, 0);
        forMesh[2].Set(halfWidth, -halfHeight, 0);
        forMesh[3].Set(-halfWidth, -halfHeight, 0);
        
        m.vertices = forMesh;
    }

    /// <summary>
    /// Keeps the part of a scaleX × scaleY quad between the fractions l and r from the left and t
    /// and b from the top, then moves it according to the alignments.
    /// </summary>
    public static void SetScaledUnitMesh(Mesh m, Vector3[] forMesh, float scaleX, float scaleY, 
                                         float l, float r, float t, float b,
                                         RatioAlignmentH rah, RatioAlignmentV rav)
    {
        if (forMesh == null)
			return;
        
        if (forMesh.Length < 4)
			return;

        // The left edge lands at (l - 0.5) × scaleX, the right at (r - 0.5) × scaleX, the top at
        // (0.5 - t) × scaleY and the bottom at (0.5 - b) × scaleY; l = 0, r = 1, t = 0, b = 1
        // gives the full quad.
        float halfWidth = (0.5f-l) * scaleX;
        float halfHeight = (0.5f-t) * scaleY;

        float uvHalfWidth = (-0.5f+r) * scaleX;
        float uvHalfHeight = (-0.5f+b) * scaleY;
        
        float xOffset = 0;
        // Left and Right move the kept part so its left or right edge sits on the full quad's
        // edge, Top and Bottom do the same vertically, and Center and Middle leave it where the
        // fractions put it. Example: scaleX 100, l 0.2, r 0.8 spans -30 to 30; Right adds 20,
        // giving -10 to 50.
        switch (rah)
        {
            case RatioAlignmentH.Left: { xOffset = -(l*scaleX); break; }
            case RatioAlignmentH.Right: { xOffset = (1 - r) * scaleX; break; }
            case RatioAlignmentH.Center: { xOffset = 0; break; }
        }
        
        float yOffset = 0;
        switch (rav)
        {
            case RatioAlignmentV.Top: { yOffset = t * scaleY; break; }
            case RatioAlignmentV.Bottom: { yOffset = -((1 - b) * scaleY); break; }
            case RatioAlignmentV.Middle: { yOffset = 0; break; }
        }

        // The x of the right corners and the y of the bottom corners come from the r and b values,
        // not from the l and t half sizes.
        forMesh[0].Set(uvHalfWidth + xOffset, halfHeight + yOffset, 0);
        forMesh[1].Set(-halfWidth + xOffset, halfHeight + yOffset, 0);
        forMesh[2].Set(uvHalfWidth + xOffset, -uvHalfHeight + yOffset, 0);
        forMesh[3].Set(-halfWidth + xOffset, -uvHalfHeight + yOffset, 0);

        m.vertices = forMesh;
    }

    /// <summary>
    /// Lays out w × h quads of unitSizeX × unitSizeY side by side as a grid centred on the origin,
    /// quad index j + i × w, with row i counted from the bottom.
    /// </summary>
    public static void SetRepeatedUnitMesh(Mesh m, int w, int h, float unitSizeX, float unitSizeY)
	{
        int count = w * h;

        Vector3[] vertices = new Vector3[count * 4];
        
        float halfWidth = unitSizeX/2;
        float halfHeight = unitSizeY/2;

        for(int i = 0; i < h; ++i)
        {
	        for(int j = 0; j < w; ++j)
	        {
	            int index = (j+i*w) * 4;
	            
	            // Example: w = 3 and unitSizeX = 2 put the quad centres at x = -2, 0 and 2.
	            float deltaX = j*unitSizeX - (w-1)*halfWidth;
	            float deltaY = i*unitSizeY - (h-1)*halfHeight;
	
	            vertices[index].Set(halfWidth+deltaX, halfHeight+deltaY, 0);
	            vertices[index+1].Set(-halfWidth+deltaX, halfHeight+deltaY, 0);
	            vertices[index+2].Set(halfWidth+deltaX, -halfHeight+deltaY, 0);
	            vertices[index+3].Set(-halfWidth+deltaX, -halfHeight+deltaY, 0);
	        }
        }
        
        m.vertices = vertices;
	}
    
    /// <summary>
    /// Square-cell version of the grid above.
    /// </summary>
    public static void SetRepeatedUnitMesh(Mesh m, int w, int h, float unitSize)
	{
        int count = w * h;
        
        Vector3[] vertices = new Vector3[count * 4];
        
        float halfSide = unitSize/2;
        
        for(int i = 0; i < h; ++i)
        {
	        for(int j = 0; j < w; ++j)
	        {
	            int index = (j+i*w) * 4;
	            
	            float deltaX = j*unitSize - (w-1)*halfSide;
	            float deltaY = i*unitSize - (h-1)*halfSide;
	
	            vertices[index].Set(halfSide+deltaX, halfSide+deltaY, 0);
	            vertices[index+1].Set(-halfSide+deltaX, halfSide+deltaY, 0);
	            vertices[index+2].Set(halfSide+deltaX, -halfSide+deltaY, 0);
	            vertices[index+3].Set(-halfSide+deltaX, -halfSide+deltaY, 0);
	        }
        }
        
        m.vertices = vertices;
	}
	
	/// <summary>
	/// Splits one unitSize square centred on the origin into w × h cells of four vertices each, in
	/// the cell order SetResolvedUV expects.
	/// </summary>
	public static void SetResolvedUnitMesh(Mesh m, int w, int h, float unitSize)
	{
        int count = w * h;

        Vector3[] vertices = new Vector3[count * 4];
        
        float left = -unitSize/2;
        float bottom = -unitSize/2;
        
        // Example: unitSize 1, w = h = 2; cell j = 1, i = 0 spans x 0 to 0.5 and y -0.5 to 0.
        float widthSize = unitSize/w;
        float heightSize = unitSize/h;

        for(int i = 0; i < h; ++i)
        {
	        for(int j = 0; j < w; ++j)
	        {
	            int index = (j+i*w) * 4;
	            
	            float currLeft = left + j*widthSize;
	            float currBottom = bottom + i*heightSize;
	            
	            float currRight = left + (j+1)*widthSize;
	            float currTop = bottom + (i+1)*heightSize;
	
	            vertices[index].Set(currRight, currTop, 0);
	            vertices[index+1].Set(currLeft, currTop, 0);
	            vertices[index+2].Set(currRight, currBottom, 0);
	            vertices[index+3].Set(currLeft, currBottom, 0);
	        }
        }
        
        m.vertices = vertices;
	}
	
	/// <summary>
	/// Same cells with six vertices each, for SetUnitTrianglesFor6 and SetResolvedUVFor6.
	/// </summary>
	public static void SetResolvedUnitMeshFor6(Mesh m, int w, int h, float unitSize)
	{
        int count = w * h;

        Vector3[] vertices = new Vector3[count * 6];
        
        float left = -unitSize/2;
        float bottom = -unitSize/2;
        
        float widthSize = unitSize/w;
        float heightSize = unitSize/h;

        for(int i = 0; i < h; ++i)
        {
	        for(int j = 0; j < w; ++j)
	        {
	            int index = (j+i*w) * 6;
	            
	            float currLeft = left + j*widthSize;
	            float currBottom = bottom + i*heightSize;
	            
	            float currRight = left + (j+1)*widthSize;
	            float currTop = bottom + (i+1)*heightSize;
	
	            vertices[index].Set(currRight, currTop, 0);
	            vertices[index+1].Set(currLeft, currTop, 0);
	            vertices[index+2].Set(currRight, currBottom, 0);
	            vertices[index+3].Set(currLeft, currBottom, 0);
	            
	            // Repeats the top-left and bottom-right corners so the second triangle has its own
	            // vertices.
	            vertices[index+4] = vertices[index+1];
	            vertices[index+5] = vertices[index+2];
	        }
        }
        
        m.vertices = vertices;
	}
	
	/// <summary>
	/// Same cells with twelve vertices each: the four corners, the centre, then copies laid out for
	/// the four triangles of SetUnitTrianglesFor5.
	/// </summary>
	public static void SetResolvedUnitMeshFor5(Mesh m, int w, int h, float unitSize)
	{
        int count = w * h;

        Vector3[] vertices = new Vector3[count * 12];
        
        float left = -unitSize/2;
        float bottom = -unitSize/2;
        
        float widthSize = unitSize/w;
        float heightSize = unitSize/h;

        for(int i = 0; i < h; ++i)
        {
	        for(int j = 0; j < w; ++j)
	        {
	            int index = (j+i*w) * 12;
	            
	            float currLeft = left + j*widthSize;
	            float currBottom = bottom + i*heightSize;
	            
	            float currRight = left + (j+1)*widthSize;
	            float currTop = bottom + (i+1)*heightSize;
	            
	            float centerX = (currLeft+currRight)/2;
	            float centerY = (currBottom+currTop)/2;
	
	            vertices[index].Set(currRight, currTop, 0);
	            vertices[index+1].Set(currLeft, currTop, 0);
	            vertices[index+2].Set(currRight, currBottom, 0);
	            vertices[index+3].Set(currLeft, currBottom, 0);
	            vertices[index+4].Set(centerX, centerY, 0);
	            
	            // Positions 5 to 11 are top-right, centre, bottom-right, centre, bottom-left,
	            // top-left, centre.
	            vertices[index+5] = vertices[index];
	            vertices[index+6] = vertices[index+4];
	            vertices[index+7] = vertices[index+2];
	            vertices[index+8] = vertices[index+4];
	            vertices[index+9] = vertices[index+3];
	            vertices[index+10] = vertices[index+1];
	            vertices[index+11] = vertices[index+4];
	        }
        }
        
        m.vertices = vertices;
	}

    /// <summary>
    /// A centred scaleX × ScaleY quad moved by (offsetX, offsetY).
    /// </summary>
    public static void SetScaledUnitMeshWithOffset(Mesh m, float scaleX, float ScaleY, 
                                                   float offsetX, float offsetY)
    {
        float halfWidth = 0.5f * scaleX;
        float halfHeight = 0.5f * ScaleY;

        m.vertices = new Vector3[] { new Vector3(halfWidth+offsetX, halfHeight+offsetY, 0),
                                     new Vector3(-halfWidth+offsetX, halfHeight+offsetY, 0),
                                     new Vector3(halfWidth+offsetX, -halfHeight+offsetY, 0),
                                     new Vector3(-halfWidth+offsetX, -halfHeight+offsetY, 0) };
    }
    
    /// <summary>
    /// Gives quad i the corners of polygons[i], in the top-right, top-left, bottom-right,
    /// bottom-left order.
    /// </summary>
    public static void SetMeshVerices(Mesh m, int count, Rect[] polygons)
    {
		if(count < 0)
    		count = 0;
    	
    	float halfWidth = 0.5f;
    	float halfHeight = 0.5f;
    	
		Vector3[] newTmp = new Vector3[] { new Vector3(halfWidth, halfHeight, 0),
								   			 new Vector3(-halfWidth, halfHeight, 0),
								   			 new Vector3(halfWidth, -halfHeight, 0),
								   			 new Vector3(-halfWidth, -halfHeight, 0) };
		
		Func<int, Vector3[]> rectSelector = delegate(int idx)
		{
			// Quads past the end of the array get a 1×1 quad at the origin.
			if(idx >= polygons.Length) return newTmp; 
			
			Rect it = polygons[idx];
			// Unlike the UV rects, y is used as is: yMax is the top edge.
			return new Vector3[] { new Vector3(it.xMax, it.yMax, 0),
								   	   new Vector3(it.xMin,  it.yMax, 0),
								   	   new Vector3(it.xMax, it.yMin, 0),
								   	   new Vector3(it.xMin,  it.yMin, 0) };
		};
		
		Vector3[] tmp = new Vector3[count*4];
		
		for(int i = 0; i < count; ++i)
		{
			int offset = i * 4;
			
			Vector3[] newVertices = rectSelector(i);
			tmp[offset] = newVertices[0];
			tmp[offset+1] = newVertices[1];
			tmp[offset+2] = newVertices[2];
			tmp[offset+3] = newVertices[3];
		}
		
		m.vertices = tmp;
    }
    
    /// <summary>
    /// Same per-quad corners, written into the vertex array the mesh already has; it must already
    /// hold at least 4 × count vertices.
    /// </summary>
    public static void SetMeshVericesFast(Mesh m, int count, Rect[] polygons)
    {    	
    	float halfWidth = 0.5f;
    	float halfHeight = 0.5f;
    	
		Vector3[] newTmp = new Vector3[] { new Vector3(halfWidth, halfHeight, 0),
								   			 new Vector3(-halfWidth, halfHeight, 0),
								   			 new Vector3(halfWidth, -halfHeight, 0),
								   			 new Vector3(-halfWidth, -halfHeight, 0) };
		
		Func<int, Vector3[]> rectSelector = delegate(int idx)
		{
			if(idx >= polygons.Length) return newTmp; 
			
			Rect it = polygons[idx];
			return new Vector3[] { new Vector3(it.xMax, it.yMax, 0),
								   	   new Vector3(it.xMin,  it.yMax, 0),
								   	   new Vector3(it.xMax, it.yMin, 0),
								   	   new Vector3(it.xMin,  it.yMin, 0) };
		};
		
		// The changed array takes effect only once it is assigned back below.
		Vector3[] tmp = m.vertices;
		for(int i = 0; i < count; ++i)
		{
			int offset = i * 4;
			
			Vector3[] newVertices = rectSelector(i);
			tmp[offset] = newVertices[0];
			tmp[offset+1] = newVertices[1];
			tmp[offset+2] = newVertices[2];
			tmp[offset+3] = newVertices[3];
		}
		
		m.vertices = tmp;
    }
    
    /// <summary>
    /// Places count quads of scaleX × ScaleY on a grid: the first at the origin, then rings of
    /// cells at growing diamond-shaped distance, stopping partway through a ring once count quads
    /// are placed.
    /// </summary>
    public static void SetScaledUnitMesh(Mesh m, float scaleX, float ScaleY, int count)
    {
    	if(count < 0)
    		count = 0;
    		
        float halfWidth = 0.5f * scaleX;
        float halfHeight = 0.5f * ScaleY;
        
        // Four steps from the centre to a diamond's tips (right, down, left, up); doubled below,
        // each is one whole quad width or height.
        Vector3[] vertices = new Vector3[] { new Vector3(halfWidth, 0, 0),
                                     new Vector3(0, -halfHeight, 0),
                                     new Vector3(-halfWidth, 0, 0),
                                     new Vector3(0, halfHeight, 0) };
                                     
        // The step along each side of the diamond to the next tip, used to walk from one tip
        // toward the next.
        Vector3[] relVertices = new Vector3[] {vertices[1]-vertices[0],
        									   vertices[2]-vertices[1],
        									   vertices[3]-vertices[2],
        									   vertices[0]-vertices[3]};

        Vector3[] meshVertices = new Vector3[count * 4];
        
        int assigned = 0;
        if(assigned < count)
        {
        	// The first quad sits at the origin.
        	meshVertices[0] = new Vector3(halfWidth, halfHeight, 0);
			meshVertices[1] = new Vector3(-halfWidth, halfHeight, 0);
			meshVertices[2] = new Vector3(halfWidth, -halfHeight, 0);
			meshVertices[3] = new Vector3(-halfWidth, -halfHeight, 0);
			++assigned;
        	
        	// Ring n holds 4 × n quads, so after n rings the total is 1 + 2n(n + 1); count = 5
        	// gives the centre plus its four neighbours.
        	for(int level = 1; assigned < count; ++level)
        	{
	        	for(int j = 0; j < 4 && assigned < count; ++j)
	        	{
	        		for(int k = 0; k < level && assigned < count; ++k, ++assigned)
	        		{
			        	// The offset works out to 2n × vertices[j] + 2k × relVertices[j]. With
			        	// scale 1, ring 2 gives cells (2,0), (1,-1), (0,-2), (-1,-1), (-2,0),
			        	// (-1,1), (0,2), (1,1).
			        	Vector3 offset = vertices[j] * level*2 + relVertices[j]*level*2*((float)k/level);
			        	
			        	int polyIdx = assigned * 4;
			        	
						meshVertices[polyIdx] = new Vector3(halfWidth, halfHeight, 0) + offset;
						meshVertices[polyIdx+1] = new Vector3(-halfWidth, halfHeight, 0) + offset;
						meshVertices[polyIdx+2] = new Vector3(halfWidth, -halfHeight, 0) + offset;
						meshVertices[polyIdx+3] = new Vector3(-halfWidth, -halfHeight, 0) + offset;
	        		}
	        	}
        	}
        }
        
        // With count 0 the mesh gets an empty vertex array.
        m.vertices = meshVertices;
    }
	#endregion
}
