/*
 * Draws each new shader and main texture once into a tiny offscreen texture so they are loaded
 * before gameplay first shows them. The lazily created singleton builds, in Awake, a quad and a
 * disabled camera that renders only the quad's layer into a 16x16 render texture. The PreRender
 * overloads fan out from a GameObject to its renderers' shared materials and then to single
 * materials. A material whose shader and texture are new is put on the quad, and the camera
 * renders once by hand.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Try to avoid introducing new shaders on the fly.
/// </summary>
public class PreRenderer : MonoBehaviour
{
    // Singleton
    private static PreRenderer s_Instance;
    /// <summary>
    /// Uses a PreRenderer already in the scene if there is one; otherwise it creates a
    /// "PreRenderer" GameObject, so the first access may add an object to the scene.
    /// </summary>
    public static PreRenderer Instance
    {
        get
        {
            if (!s_Instance)
            {
                // Not yet available
                s_Instance = (PreRenderer)GameObject.FindObjectOfType(typeof(PreRenderer));
                if (!s_Instance)
                {
                    // Not available in scene
                    GameObject go = new GameObject("PreRenderer");
                    s_Instance = go.AddComponent<PreRenderer>();
                }
            }
            return s_Instance;
        }
    }

    private Camera activeCamera;
    private RenderTexture renderTexture;

	public void PreRender(GameObject go)
	{
		if(go)
		{
			// Passing true includes inactive children, so prefabs that start disabled, such as
			// pooled copies, are still covered.
			Renderer[] ren = go.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer r in ren)
				PreRender(r.sharedMaterials);
		}
	}
	
	public void PreRender(Renderer r)
	{
		PreRender(r.sharedMaterials);
	}

	public void PreRender(Material[] mats)
	{
		foreach(Material mat in mats)
		{
            if (mat)
            {
                PreRender(mat);
            }
		}
	}

    /// <summary>
    /// Draws with the material's first pass straight into the camera's target texture, then sets
    /// the target back to null, the default target. Needs Awake to have created activeCamera.
    /// </summary>
    public void PreRender(Mesh mesh, Material mat)
    {
        Graphics.SetRenderTarget(activeCamera.targetTexture);
        mat.SetPass(0);
        Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
        Graphics.SetRenderTarget(null);
    }
	
	// Chache what is used
	private HashSet<int> done = new HashSet<int> ();
 	public void PreRender(Material mat)
	{		
		int key = mat.shader.GetHashCode();
		int texKey = mat.mainTexture ? mat.mainTexture.GetHashCode() : key;
		// Skipped only when both keys are known. Two materials with the same shader but different
		// main textures both render. A material with no main texture uses the shader key twice.
		if (done.Contains(key) && done.Contains(texKey))
		{
			return;			
		}
        id++;
		done.Add(texKey);
		done.Add(key);
        // renderer is this object's MeshRenderer added in Awake. The camera is disabled, so Render
        // draws exactly one frame.
        renderer.sharedMaterial = mat;
        activeCamera.Render();
	}

    private int id;
    /// <summary>
    /// Side length in pixels of the square render texture.
    /// </summary>
    private int texSize = 16;

	// Instantiate a quad and set it as rendertexture
    // This is still much faster than rendering a scene with a quad xD
    void Awake()
    {
        // Create quad
        Mesh quadMesh = new Mesh();
        // The quad spans -1..1 at z = 1 in the object's own space, and the camera shares that
        // transform. At distance 1 a 90-degree field of view has a half-height of tan 45 = 1, so
        // the quad fills the view, between the near plane at 0.5 and the far plane at 2.
        quadMesh.vertices = new Vector3[] {
			new Vector3(-1, -1, 1),
			new Vector3(1,  -1, 1),
			new Vector3(-1, 1,  1),
			new Vector3(1,  1,  1)
		};
        quadMesh.normals = new Vector3[] {
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1)
		};
        quadMesh.tangents = new Vector4[] {
			new Vector4(1, 0, 0, 1),
			new Vector4(1, 0, 0, 1),
			new Vector4(1, 0, 0, 1),
			new Vector4(1, 0, 0, 1)
		};
        quadMesh.colors = new Color[] {
			Color.white,
			Color.white,
			Color.white,
			Color.white
		};
        quadMesh.uv = new Vector2[] {
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(1, 1)
		};
        quadMesh.triangles = new int[] {
			2,1,0, 2,3,1
		};
        gameObject.AddComponent<MeshFilter>().mesh = quadMesh;

        gameObject.AddComponent<MeshRenderer>();
        gameObject.layer = 27;

        // The cam
        renderTexture = new RenderTexture(texSize, texSize, 24);
        renderTexture.Create();
        activeCamera = gameObject.AddComponent<Camera>();
        activeCamera.clearFlags = CameraClearFlags.Color;
        activeCamera.targetTexture = renderTexture;
        activeCamera.enabled = false;    // Manual rendering
        activeCamera.fieldOfView = 90;
        activeCamera.nearClipPlane = 0.5f;
        activeCamera.farClipPlane = 2;
        // The culling mask holds only layer 27, the quad's layer, so this camera draws nothing
        // from the scene.
        activeCamera.cullingMask = 1 << gameObject.layer;
        // Places the quad and camera far from the level.
        activeCamera.transform.position = new Vector3(-1e5f, 1e5f, -1e5f);
    }
}
