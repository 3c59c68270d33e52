/*
 * Builds a shuffled 0..255 permutation at construction. On request it bakes the permutation and
 * the gradient tables into small point-filtered, repeating textures for noise shaders. Call
 * LoadResourcesFor2DNoise or LoadResourcesFor3DNoise before the matching getters; until then the
 * getters return null. The shuffle draws on UnityEngine.Random, so that generator's state at
 * construction decides the permutation.
 */
using UnityEngine;

// Permutation tables and gradients of Perlin's improved noise, as textures for the nebula shaders.
public class ImprovedPerlinNoise {
	const int SIZE = 256;

	int[] m_perm = new int[SIZE + SIZE];

	Texture2D m_permTable1D, m_permTable2D, m_gradient2D, m_gradient3D;

	static float[] GRADIENT2 = new float[] {
		0, 1,
		1, 1,
		1, 0,
		1, -1,
		0, -1,
		-1, -1,
		-1, 0,
		-1, 1,
	};

	static float[] GRADIENT3 = new float[] {
		1, 1, 0,
		-1, 1, 0,
		1, -1, 0,
		-1, -1, 0,
		1, 0, 1,
		-1, 0, 1,
		1, 0, -1,
		-1, 0, -1,
		0, 1, 1,
		0, -1, 1,
		0, 1, -1,
		0, -1, -1,
		1, 1, 0,
		0, -1, 1,
		-1, 1, 0,
		0, -1, -1,
	};

	// a random permutation, from UnityEngine.Random
	public ImprovedPerlinNoise(){
		for(int i = 0; i < SIZE; i++){
			m_perm[i] = i;
		}
		for(int i = 0; i < SIZE; i++){
			// Fisher–Yates shuffle: the int overload of Random.Range excludes SIZE, so j runs from
			// i to 255.
			int j = Random.Range(i, SIZE);
			int temp = m_perm[i];
			m_perm[i] = m_perm[j];
			m_perm[j] = temp;
		}
		for(int i = 0; i < SIZE; i++){
			// The second copy lets lookups such as m_perm[x + 1] and m_perm[A + 1] reach index 511
			// without wrapping.
			m_perm[SIZE + i] = m_perm[i];
		}
	}

	public void LoadResourcesFor2DNoise(){
		LoadPermTable1D();
		LoadGradient2D();
	}

	public void LoadResourcesFor3DNoise(){
		LoadPermTable2D();
		LoadGradient3D();
	}

	public Texture2D GetPermutationTable1D(){
		return m_permTable1D;
	}

	public Texture2D GetPermutationTable2D(){
		return m_permTable2D;
	}

	public Texture2D GetGradient2D(){
		return m_gradient2D;
	}

	public Texture2D GetGradient3D(){
		return m_gradient3D;
	}

	void LoadPermTable1D(){
		// The texture is linear and point-filtered, so each stored value reads back unchanged;
		// alpha holds m_perm[x] / 255.
		m_permTable1D = new Texture2D(SIZE, 1, TextureFormat.Alpha8, false, true);
		m_permTable1D.filterMode = FilterMode.Point;
		m_permTable1D.wrapMode = TextureWrapMode.Repeat;
		for(int x = 0; x < SIZE; x++){
			m_permTable1D.SetPixel(x, 0, new Color(0, 0, 0, m_perm[x] / 255f));
		}
		m_permTable1D.Apply();
	}

	// each pixel holds the four hashed corners AA, AB, BA, BB of its cell
	void LoadPermTable2D(){
		m_permTable2D = new Texture2D(SIZE, SIZE, TextureFormat.ARGB32, false, true);
		m_permTable2D.filterMode = FilterMode.Point;
		m_permTable2D.wrapMode = TextureWrapMode.Repeat;
		for(int x = 0; x < SIZE; x++){
			for(int y = 0; y < SIZE; y++){
				// With m_perm[x] = 10 and y = 3, A is 13, so AA = m_perm[13] and AB = m_perm[14].
				int A = m_perm[x] + y;
				int AA = m_perm[A];
				int AB = m_perm[A + 1];
				int B = m_perm[x + 1] + y;
				int BA = m_perm[B];
				int BB = m_perm[B + 1];
				m_permTable2D.SetPixel(x, y, new Color(AA / 255f, AB / 255f, BA / 255f, BB / 255f));
			}
		}
		m_permTable2D.Apply();
	}

	void LoadGradient2D(){
		m_gradient2D = new Texture2D(8, 1, TextureFormat.RGB24, false, true);
		m_gradient2D.filterMode = FilterMode.Point;
		m_gradient2D.wrapMode = TextureWrapMode.Repeat;
		for(int i = 0; i < 8; i++){
			// Maps each component from -1..1 to 0..1: -1 becomes 0, 0 becomes 0.5 and 1 becomes 1.
			float R = (GRADIENT2[i * 2 + 0] + 1f) * 0.5f;
			float G = (GRADIENT2[i * 2 + 1] + 1f) * 0.5f;
			m_gradient2D.SetPixel(i, 0, new Color(R, G, 0, 1));
		}
		m_gradient2D.Apply();
	}

	void LoadGradient3D(){
		m_gradient3D = new Texture2D(SIZE, 1, TextureFormat.RGB24, false, true);
		m_gradient3D.filterMode = FilterMode.Point;
		m_gradient3D.wrapMode = TextureWrapMode.Repeat;
		for(int i = 0; i < SIZE; i++){
			// Pixel i holds the gradient at row m_perm[i] % 16 of the table's 16 rows.
			int idx = m_perm[i] % 16;
			float R = (GRADIENT3[idx * 3 + 0] + 1f) * 0.5f;
			float G = (GRADIENT3[idx * 3 + 1] + 1f) * 0.5f;
			float B = (GRADIENT3[idx * 3 + 2] + 1f) * 0.5f;
			m_gradient3D.SetPixel(i, 0, new Color(R, G, B, 1));
		}
		m_gradient3D.Apply();
	}
}
