namespace Tests;

using System.IO;
using UnityEngine;
using UniverseBox;
using Xunit;

[Collection("game")]
public class ToolTests
{
	[Fact]
	public void TheComposerSavesADocumentWithTwoLayersAndLoadsItBack()
	{
		Host.Start();
		string doc = Path.Combine(TestSetup.Folder, "nebula.ubd");
		UniverseComposer composer = Engine.CreateSceneObject("composer", typeof(UniverseComposer)).GetComponent<UniverseComposer>();
		composer.docPath = doc;
		composer.layerPrefab.textureSize = 16;
		composer.addLayer = true;
		Host.Frames(1);
		composer.addLayer = true;
		Host.Frames(1);
		ComposeLayer[] layers = composer.GetComponentsInChildren<ComposeLayer>();
		layers[1].fov = 45f;
		layers[1].brushPaintTarget = EPaintTarget.Distort;
		Object.DestroyImmediate(composer.gameObject); // saves on destroy

		UniverseComposer loaded = Engine.CreateSceneObject("composer", typeof(UniverseComposer)).GetComponent<UniverseComposer>();
		loaded.docPath = doc;
		Host.Frames(2);
		layers = loaded.GetComponentsInChildren<ComposeLayer>();
		Xunit.Assert.Equal(new[] { "layer-1", "layer-2" }, System.Array.ConvertAll(layers, l => l.name));
		Xunit.Assert.Equal(45f, layers[1].fov);
		Xunit.Assert.Equal(EPaintTarget.Distort, layers[1].brushPaintTarget);
		Xunit.Assert.Equal(16, layers[1].textureSize);
		Object.DestroyImmediate(loaded.gameObject);
	}
}
