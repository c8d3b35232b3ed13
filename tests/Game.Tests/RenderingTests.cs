/*
 * Drives rendering components frame by frame through FrameLoop and reads back the Unity state they
 * leave behind: line points for a ring, an outline and a hook, combined and welded meshes,
 * material tints and fades, and one render texture shared by a camera and two images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

namespace Game.Tests
{
	public class RenderingTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test starts on a reset frame loop.
		/// </summary>
		public RenderingTests() { FrameLoop.Reset(); }

		/// <summary>
		/// A unit right triangle with its corner at x; Triangle(0) and Triangle(1) share only the
		/// vertex (1, 0, 0).
		/// </summary>
		static Mesh Triangle(float x) { return new Mesh { vertices = new[] { new Vector3(x, 0, 0), new Vector3(x + 1, 0, 0), new Vector3(x, 1, 0) }, triangles = new[] { 0, 1, 2 } }; }

		[Fact]
		public void RingAndOutlineDrawTheirLines()
		{
			var ring = Add<ProceduralRing>("ring", "Radius", 2f, "Thickness", 0.3f);
			FrameLoop.Step();
			var line = ring.GetComponent<LineRenderer>();
			// These results fit a circle drawn from +z in steps of 7.5 degrees: 49 points, point 0
			// at (0, 0, 2), and, after the radius change, point 12 at x 3. Twelve steps of 7.5
			// degrees make the quarter turn from +z to +x.
			Assert.Equal(49, line.positionCount);
			Assert.Equal(new Vector3(0, 0, 2), line.GetPosition(0));
			Assert.Equal(0.3f, line.widthMultiplier);
			ring.updateRadius(3f);
			FrameLoop.Step();
			Assert.Equal(3f, line.GetPosition(12).x, 4);
			ring.gameObject.SetActive(false);
			Assert.False(line.enabled);

			var outline = Add<ProceduralOutline>("outline", "Offset", 1f, "Points", new List<Vector2> { new Vector2(0, 0), new Vector2(0, 2), new Vector2(2, 2), new Vector2(2, 0) });
			FrameLoop.Step();
			var border = outline.GetComponent<LineRenderer>();
			// A 2 by 2 square offset outward by 1. Corner (0, 0) moves along its diagonal to about
			// (-0.707, -0.707), so x + y is -√2. Point 4 repeats point 0 to close the loop.
			Assert.Equal(6, border.positionCount);
			Assert.Equal(-Mathf.Sqrt(2f), border.GetPosition(0).x + border.GetPosition(0).y, 4);
			Assert.Equal(border.GetPosition(0), border.GetPosition(4));
		}

		[Fact]
		public void HookSpreadsThenShrinksAndGrabsThePlayer()
		{
			var hook = new GameObject("hook").AddComponent<HookMovement>();
			FrameLoop.Step();
			hook.SetSpreadingDuration(0.5f);
			hook.SetShrinkingDuration(0.5f);
			hook.SetSpreadingDistance(10f);
			LineRenderer grabbed = null;
			hook.OnPlayerGrab = l => grabbed = l;
			hook.StartSpreading(new GameObject("boss"), Vector3.forward);
			FrameLoop.Run(20);
			var line = hook.GetComponent<LineRenderer>();
			Assert.Equal(20, line.positionCount);
			Assert.InRange(hook.GetComponent<BoxCollider>().center.z, line.GetPosition(15).z, line.GetPosition(19).z);
			var player = new GameObject("player", typeof(BoxCollider)) { tag = "Player" };
			// SendMessage calls the hook's trigger handler directly with a collider tagged Player,
			// so no physics step is needed.
			hook.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
			Assert.Same(line, grabbed);
			// Once it has shrunk back, the hook is expected to deactivate itself and clear its
			// line.
			FrameLoop.Run(40);
			Assert.False(hook.gameObject.activeSelf);
			Assert.Equal(0, line.positionCount);
		}

		[Fact]
		public void MeshesCombineAndWeld()
		{
			var root = new GameObject("root").AddComponent<MeshCombine>();
			var shared = new Material((Shader)null);
			for (int i = 0; i < 2; i++)
			{
				var part = new GameObject("part" + i, typeof(MeshFilter), typeof(MeshRenderer));
				part.transform.SetParent(root.transform);
				part.transform.localPosition = new Vector3(0, 0, i);
				part.GetComponent<MeshFilter>().sharedMesh = Triangle(0);
				part.GetComponent<MeshRenderer>().sharedMaterial = shared;
			}
			FrameLoop.Step();
			var combined = root.transform.Find("Combined mesh");
			Mesh mesh = combined.GetComponent<MeshFilter>().mesh;
			Assert.Equal(6, mesh.vertices.Length);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mesh.triangles);
			Assert.Equal(1f, mesh.vertices[5].z);
			Assert.Same(shared, combined.GetComponent<MeshRenderer>().sharedMaterial);
			Assert.False(root.transform.GetChild(0).GetComponent<Renderer>().enabled);

			var tools = Add<MeshTools>("tools", "threshold", 0.01f, "bucketStep", 1f);
			Mesh twin = new Mesh();
			// With mergeSubMeshes true and useMatrices false, the six raw vertices are copied
			// unchanged, so (1, 0, 0) appears twice before welding.
			twin.CombineMeshes(new[] { new CombineInstance { mesh = Triangle(0) }, new CombineInstance { mesh = Triangle(1) } }, true, false);
			tools.AutoWeld(twin);
			// Welding within 0.01 merges the duplicate into index 1, so the second triangle's 3,
			// 4, 5 become 1, 3, 4.
			Assert.Equal(5, twin.vertices.Length);
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 4 }, twin.triangles);
		}

		[Fact]
		public void MaterialEffectsTintTheirRenderers()
		{
			var palette = new Material((Shader)null) { name = "Color_Palette" };
			var metal = new Material((Shader)null) { name = "Metal" };
			var car = new GameObject("car").AddComponent<RandomColorAssigner>();
			var body = new GameObject("body", typeof(MeshRenderer));
			body.transform.SetParent(car.transform);
			body.GetComponent<Renderer>().sharedMaterials = new[] { palette, metal };
			Random.InitState(3);
			FrameLoop.Step();
			Material[] own = body.GetComponent<Renderer>().materials;
			// Only the renderer's own copy of the Color_Palette material is expected to get a
			// texture offset, on a multiple of 1/16 with seed 3. The Metal copy and the shared
			// palette material keep none.
			Assert.Equal(0f, own[0].GetTextureOffset("_MainTex").y % 0.0625f, 4);
			Assert.False(own[1].HasProperty("_MainTex_ST"));
			Assert.False(palette.HasProperty("_MainTex_ST"));

			var gun = new GameObject("gun", typeof(MeshRenderer));
			Add<ShadowHandler>("shadow", "Player", new GameObject("player"), "playerGun", gun);
			FrameLoop.Run(2);
			Assert.Equal(new Color(1, 1, 1, 0.5f), gun.GetComponent<Renderer>().material.color);

			var background = new GameObject("bg", typeof(MeshRenderer)).AddComponent<BackgroundFade>();
			FrameLoop.Step();
			background.StartCoroutine(background.FadeOut(0f));
			FrameLoop.Run(110);
			Assert.InRange(background.GetComponent<Renderer>().material.GetColor("_TintColor").a, 0.99f, 1.01f);
		}

		[Fact]
		public void CameraHelpersSetUpTheirCameras()
		{
			var cameraObject = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
			cameraObject.AddComponent<CameraMain>();
			cameraObject.AddComponent<InitOrtographicSize>();
			var output = new GameObject("screen").AddComponent<RawImage>();
			var copy = new GameObject("copy").AddComponent<RawImage>();
			Add<RuntimeRenderTexture>("rtt", "RenderCamera", cameraObject.GetComponent<Camera>(), "outPutImage", output);
			Add<CopyImageFrom>("copier", "OriginalImage", output, "CopiedImage", copy);
			FrameLoop.Step();
			Assert.Same(cameraObject.GetComponent<Camera>(), CameraMain.main);
			// InitOrtographicSize is expected to set the size to the screen's aspect ratio times
			// 10.
			Assert.Equal(Screen.width / (float)Screen.height * 10f, CameraMain.main.orthographicSize);
			Assert.NotNull(output.texture);
			Assert.Same(output.texture, CameraMain.main.targetTexture);
			Assert.Same(output.texture, copy.texture);
		}
	}
}
