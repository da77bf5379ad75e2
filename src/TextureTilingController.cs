using UnityEngine;

public class TextureTilingController : MonoBehaviour 
{
	/// <summary>
	/// Stores current texture.
	/// Текущая текстура.
	/// </summary>
	public Texture texture;
	
	/// <summary>
	/// Mesh / texture size proportion - amount of meters between two tiled textures on X axis in case of no scaling.
	/// Пропорции размера меша и текстуры - количество метров между двумя текстурами по оси Х при отсутствии скейлинга.
	/// </summary>
	public float textureToMeshZ = 2f;
	
	/// <summary>
	/// Stores current scale
	/// Текущий скейл
	/// </summary>
	private Vector3 prevScale = Vector3.one;
	
	/// <summary>
	/// Stores current texture / mesh proportions
	/// Пропорции размера меша и текстуры - количество метров между двумя текстурами по оси Х при отсутствии скейлинга.
	/// </summary>
	private float prevTextureToMeshZ = -1;
	
	/// <summary>
	/// Starts this instance.
	/// Запуск.
	/// </summary>
	void Start() 
	{
		if(GetComponentsInChildren<Renderer>(true) != null)
		{
			// Seeds the previous values so the first Update retiles only if something has changed
			// since Start.
			prevScale = gameObject.transform.lossyScale;
			prevTextureToMeshZ = textureToMeshZ;
		}
	}
	
	/// <summary>
	/// Updates this instance.
	/// Обновление.
	/// </summary>
	void Update()
	{
		// Retiles only when the world scale or the proportion changes. Approximately keeps float
		// noise from retiling every frame.
		if(gameObject.transform.lossyScale != prevScale || !Mathf.Approximately(textureToMeshZ, prevTextureToMeshZ))
		{
			UpdateTiling();
		}
		
		prevScale = gameObject.transform.lossyScale;
		prevTextureToMeshZ = textureToMeshZ;
	}
	
	/// <summary>
	/// Updates the tiling on every renderer's material.
	/// Обновляет тайлинг текстур на материалах всех рендереров.
	/// </summary>
	[ContextMenu("UpdateTiling")]
	private void UpdateTiling()
	{
        // Base tiling at a world scale of 1, which the scale below multiplies.
        float MAXX = 10f;//初始tilling
        float MAXZ = 10f;
		// With no texture the tiling is never touched.
		if(texture != null)
		{
			// Keeps the texture's aspect ratio. A 1024x512 texture with textureToMeshZ 2 gives 4,
			// so at scale 1 the tiling is (10/4, 10/2) = (2.5, 5).
			float textureToMeshX = (((float)texture.width / (float)texture.height) * textureToMeshZ);

            Renderer[] rendererChilds = GetComponentsInChildren<Renderer>(true);
			if(rendererChilds != null)
			{
                foreach (Renderer renderChild in rendererChilds)
				{
                    // Renderers tagged jinshu, zhuangrentai or UnTiling keep their own tiling.
                    if (renderChild.gameObject.tag != "jinshu" && renderChild.gameObject.tag != "zhuangrentai" && renderChild.gameObject.tag != "UnTiling")
                    {
                        // With currClothItemId 0 every renderer is retiled. Otherwise only
                        // renderers whose parent is named prefix plus id are retiled, along with
                        // their own child renderers.
                        if (AppLocalData.currClothItemId == 0)
                        {
                            // Renderer.materials hands back per-renderer instances, so each
                            // renderer's tiling is set separately.
                            foreach (Material material in renderChild.materials)
                            {
                                material.mainTextureScale = new Vector2((MAXX * gameObject.transform.lossyScale.x) / textureToMeshX, (MAXZ * gameObject.transform.lossyScale.z) / textureToMeshZ);
                            }
                        }
                        else
                        {
                            if (renderChild.gameObject.transform.parent.name == AppLocalData.modelsClothItemInternalName + AppLocalData.currClothItemId)
                            {
                                foreach (Material material in renderChild.materials)
                                {
                                    material.mainTextureScale = new Vector2((MAXX * gameObject.transform.lossyScale.x) / textureToMeshX, (MAXZ * gameObject.transform.lossyScale.z) / textureToMeshZ);
                                }
                                Renderer[] rendererChilds1 = renderChild.gameObject.GetComponentsInChildren<Renderer>(true);
                                foreach(Renderer renderChild1 in rendererChilds1)
                                {
                                    foreach (Material material in renderChild1.materials)
                                    {
                                        material.mainTextureScale = new Vector2((MAXX * gameObject.transform.lossyScale.x) / textureToMeshX, (MAXZ * gameObject.transform.lossyScale.z) / textureToMeshZ);
                                    }
                                }
                                
                            }

                        }
                    }                  
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshs the tiling.
	/// Перезаписывает тайлинг.
	/// </summary>
	public void RefreshTiling()
	{
		UpdateTiling();
	}
}
