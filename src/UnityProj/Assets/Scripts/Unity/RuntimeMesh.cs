/*
 * Owns a Mesh built at runtime plus cloned materials on a given GameObject, reusing or adding the
 * object's MeshFilter and MeshRenderer. Init must run first, because every material setter writes
 * to the renderer it stores. Each material passed in is cloned with Instantiate, and the clone,
 * not the argument, goes to the renderer, so this object owns and later destroys those clones.
 * Free destroys the mesh, both components and the clones, then clears every field so Init can run
 * again.
 */
using UnityEngine;

public class RuntimeMesh
{
    Mesh m_Mesh;
    MeshFilter m_MeshFilter;
    MeshRenderer m_MeshRenderer;
    Material[] m_Materials;

    public Mesh mesh
    {
        get { return m_Mesh; }
    }

    public Material material
    {
        get
        {
            // This is null before Init, and the array is empty when Init or SetMaterial was given
            // null.
            if (m_Materials == null || m_Materials.Length == 0)
            {
                return null;
            }
            return m_Materials[0];
        }
    }

    public Material[] materials
    {
        get
        {
            // Returns the internal array itself, not a copy.
            return m_Materials;
        }
    }

    public MeshRenderer renderer
    {
        get { return m_MeshRenderer; }
    }

    public void Init(GameObject go, Material mat)
    {
        // A second Init on the same instance only logs a warning; call Free first to rebuild.
        if (m_Mesh != null)
        {
            Debug.LogWarning("Mesh 已经存在，创建失败");
            return;
        }

        m_Mesh = new Mesh();
        m_Mesh.name = go.name + " Mesh";

        m_MeshFilter = go.GetComponent<MeshFilter>();
        if (null == m_MeshFilter)
        {
            m_MeshFilter = go.AddComponent<MeshFilter>();
        }
        m_MeshFilter.mesh = m_Mesh;

        if (mat != null)
        {
            m_Materials = new Material[1];
            m_Materials[0] = GameObject.Instantiate(mat);
            m_Materials[0].name = mat.name + " (Runtime)";
        }
        else
        {
            m_Materials = new Material[0];
        }

        m_MeshRenderer = go.GetComponent<MeshRenderer>();
        if (null == m_MeshRenderer)
        {
            m_MeshRenderer = go.AddComponent<MeshRenderer>();
        }

        // Any material already on the renderer is destroyed before the clones replace it.
        if (m_MeshRenderer.sharedMaterial != null)
        {
            GameObject.Destroy(m_MeshRenderer.sharedMaterial);
        }

        m_MeshRenderer.sharedMaterials = m_Materials;
    }

	public void SetMaterial(Material mat) {
		
		// Clones from earlier calls are destroyed before the new clone is made.
		if(m_Materials != null)
		{
			for(int i=0;i<m_Materials.Length;++i)
			{
				if(m_Materials[i] != null)
				{
					GameObject.Destroy(m_Materials[i]);
				}
			}
			m_Materials=null;
		}

		if (mat != null)
		{
			m_Materials = new Material[1];
			m_Materials[0] = GameObject.Instantiate(mat);
			m_Materials[0].name = mat.name + " (Runtime)";
		}
		else
		{
			m_Materials = new Material[0];
		}
		m_MeshRenderer.sharedMaterials = m_Materials;
	}

    /// <summary>
    /// Appends a clone of mat after the existing materials and returns that clone; for example, two
    /// materials become three, with the new clone at index 2. A null mat changes nothing and
    /// returns null.
    /// </summary>
    public Material AddMaterial(Material mat)
    {
        if (mat == null)
        {
            return null;
        }

        Material m = null;

        if (m_Materials != null)
        {
            Material[] _tempmats = new Material[m_Materials.Length + 1];
            for (int i = 0; i < m_Materials.Length; ++i)
            {
                _tempmats[i] = m_Materials[i];
            }
            _tempmats[m_Materials.Length] = GameObject.Instantiate(mat);
            _tempmats[m_Materials.Length].name = mat.name + " (Runtime)";

            m = _tempmats[m_Materials.Length];

            m_Materials = _tempmats;
        }
        else
        {
            m_Materials = new Material[1];
            m_Materials[0] = GameObject.Instantiate(mat);
            m_Materials[0].name = mat.name + " (Runtime)";

            m = m_Materials[0];
        }

        m_MeshRenderer.sharedMaterials = m_Materials;
        return m;
    }

    public void SetMaterials(Material[] mats)
    {
        if (m_Materials != null)
        {
            for (int i = 0; i < m_Materials.Length; ++i)
            {
                if (m_Materials[i] != null)
                {
                    GameObject.Destroy(m_Materials[i]);
                }
            }
            m_Materials = null;
        }
        if (mats != null)
        {
            m_Materials = new Material[mats.Length];
            for (int i = 0; i < mats.Length; i++)
            {
                // Each entry of mats is cloned, so no entry may be null.
                m_Materials[i] = GameObject.Instantiate(mats[i]);
                m_Materials[i].name = mats[i].name + " (Runtime)";
            }
        }
        else
        {
            m_Materials = new Material[0];
        }
        m_MeshRenderer.sharedMaterials = m_Materials;
    }

    public void Free()
    {
        // Object.Destroy takes effect at the end of the frame, but the fields below are cleared at
        // once.
        GameObject.Destroy(m_Mesh);
        GameObject.Destroy(m_MeshRenderer);
        GameObject.Destroy(m_MeshFilter);

        if (m_Materials != null)
        {
            for (int i = 0; i < m_Materials.Length; ++i)
            {
                GameObject.Destroy(m_Materials[i]);
                m_Materials[i] = null;
            }
        }

        m_Mesh = null;
        m_MeshRenderer = null;
        m_MeshFilter = null;
        m_Materials = null;
    }
}
