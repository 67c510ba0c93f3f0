/*
 * Pushes the entity sign and icon visibility flags and the warning mask to global shader
 * properties every frame. It then draws all sign quads in one procedural call, reading from the
 * model's sign buffer.
 */
using UnityEngine;

public class EntitySignRenderer{
  public PlanetFactory factory;
  public FactoryModel factoryModel;
  public static bool entitySignOn = true;
  public static bool showSign = true;
  public static bool showIcon = true;
  /// <summary>
  /// Bit mask passed unchanged to the shader as _EntitySignMask; the default sets the low ten bits.
  /// </summary>
  public static int buildingWarnMask = 0b1111111111;
	private Material entitySignMat;
  
  public EntitySignRenderer()
  {
   
  }

  public void Init()
  {
    entitySignMat = Configs.builtin.entitySignMat;
  }

	public void Free()
	{
	}

  public void Draw()
  {
		Shader.SetGlobalFloat("_Global_ShowEntitySign", (showSign && entitySignOn)?1.0f:0.0f);
		Shader.SetGlobalFloat("_Global_ShowEntityIcon", (showIcon && entitySignOn)?1.0f:0.0f);
		Shader.SetGlobalInt("_EntitySignMask", buildingWarnMask);
		// Nothing is drawn until entityCursor exceeds 1. Each slot below the cursor gets eight
		// vertices, which is two quads in MeshTopology.Quads, so a cursor of 5 draws 40 vertices.
		if (factory.entityCursor > 1)
		{
			entitySignMat.SetBuffer("_SignBuffer", factoryModel.entitySignBuffer);
			entitySignMat.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Quads, 8 * factory.entityCursor, 1);
		} 
  }
}
