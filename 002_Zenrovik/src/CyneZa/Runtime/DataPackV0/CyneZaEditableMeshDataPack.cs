/*
 * Captures a whole editable mesh into one MessagePack struct and restores it: its source mesh,
 * modifier stack, texture-paint data, material list and options. Serialize tests each live
 * modifier's concrete class to build the matching per-type data pack, and each nested part fills
 * itself through its own Serialize. Deserialize rebuilds the modifier stack and material list in
 * place on an existing mesh. It recreates each modifier from the type its pack names before
 * copying values into it, and restores the saved current indices only after the lists are filled.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	/// <summary>
	/// A struct can only implement interfaces, so the fully qualified base is the like-named
	/// interface in the outer Runtime namespace.
	/// </summary>
	[MessagePackObject]
	public struct CyneZaEditableMeshDataPack : Zenrovik.CyneZa.Runtime.CyneZaEditableMeshDataPack
	{
		[Key(0)]
		public SourceMeshDataPack    sourceMesh;
		[Key(1)]
		public UMXModifierDataPack[]            modifiers;
		[Key(2)]
		public int                    modifiersCurrentIndex;
		[Key(3)]
		public TexturePaintDataPack[] texturepaintdata;
		[Key(4)]
		public int                    materialIndex;
		[Key(5)]
		public UnityMaterialObjectLink[]        materials;
		[Key(6)]
		public CyneZaEditableMeshOptionDataPack options;

		public void Serialize(CyneZaEditableMesh modelerMesh)
		{
			sourceMesh.Serialize(modelerMesh.SourceMesh);
			// 수정자
			if (modelerMesh.Modifiers != null)
			{
				modifiersCurrentIndex = modelerMesh.Modifiers.CurrentIndex;

				// Each modifier gets one slot, in stack order; a modifier of none of the eight
				// tested classes leaves its slot null.
				modifiers = new UMXModifierDataPack[modelerMesh.Modifiers.Count];

				for (int i = 0; i < modelerMesh.Modifiers.Count; ++i)
				{
					var modifier = modelerMesh.Modifiers[i];
					if (modifier is BendModifier bendModifier)
					{
						var dataPack = new BendModifierDataPack();
						dataPack.Serialize(bendModifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is FFD2x2x2Modifier ffd2Modifier)
					{
						var dataPack = new FFD2x2x2ModifierDataPack();
						dataPack.Serialize(ffd2Modifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is FFD3x3x3Modifier ffd3Modifier)
					{
						var dataPack = new FFD3x3x3ModifierDataPack();
						dataPack.Serialize(ffd3Modifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is FFD4x4x4Modifier ffd4Modifier)
					{
						var dataPack = new FFD4x4x4ModifierDataPack();
						dataPack.Serialize(ffd4Modifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is MirrorModifier mirrorModifier)
					{
						var dataPack = new MirrorModifierDataPack();
						dataPack.Serialize(mirrorModifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is PushModifier pushModifier)
					{
						var dataPack = new PushModifierDataPack();
						dataPack.Serialize(pushModifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is ShellModifier shellModifier)
					{
						var dataPack = new ShellModifierDataPack();
						dataPack.Serialize(shellModifier);
						modifiers[i] = dataPack;
					}
					else if (modifier is SubdivideModifier subdivideModifier)
					{
						var dataPack = new SubdivideModifierDataPack();
						dataPack.Serialize(subdivideModifier);
						modifiers[i] = dataPack;
					}
				}
			}
			else
			{
				modifiers = null;
			}

			// texturePaint
			texturepaintdata = new TexturePaintDataPack[modelerMesh.texturepaintdata?.Count ?? 0];
			for (int i = 0; i < texturepaintdata.Length; i++)
			{
				texturepaintdata[i].Serialize(modelerMesh.texturepaintdata[i]);
			}
			materialIndex = modelerMesh.GetCurrentMaterialIndex();
			// materials
			materials = new UnityMaterialObjectLink[modelerMesh.MaterialsList?.Count ?? 0];
			for (int i = 0; i < materials.Length; i++)
			{
				materials[i].Serialize(modelerMesh.MaterialsList[i]);
			}

			// options
			options.Serialize(modelerMesh.localOptions);
		}

		public void Deserialize(ref CyneZaEditableMesh modelerMesh)
		{
			sourceMesh.Deserialize(modelerMesh.SourceMesh);
			// 수정자
			if (modelerMesh.Modifiers != null)
			{
				// The stack is cleared and reinitialised before inserting, so each modifier goes
				// in at its saved index i and the restored stack keeps the saved order.
				modelerMesh.Modifiers.Clear();
				modelerMesh.Modifiers.Initialize(modelerMesh);

				for (int i = 0; i < modifiers.Length; i++)
				{
					var instantiatedModifier = modelerMesh.Modifiers.DeserializeInsertModifier(modelerMesh, i, modifiers[i].ModifierType);
					modifiers[i].Deserialize(instantiatedModifier);
				}

				modelerMesh.Modifiers.CurrentIndex = modifiersCurrentIndex;
			}

			// The index is reset first so that it is -1 while the list is empty.
			modelerMesh.Materials.CurrentIndex = -1;
			modelerMesh.Materials.Clear();
			for (int i = 0; i < materials.Length; i++)
			{
				materials[i].Deserialize(out Material material);
				modelerMesh.Materials.Add(material);
			}
			// An out-of-range saved index falls back to -1. For example, with 3 materials a saved
			// 3 or 5 yields -1, while a saved 2 selects the last material.
			if (materialIndex >= 0 && materialIndex < materials.Length)
				modelerMesh.Materials.CurrentIndex  = materialIndex;
			else
				modelerMesh.Materials.CurrentIndex = -1;

			// texturePaint
			modelerMesh.texturepaintdata.Clear();
			// If the saved array is null, the lifted comparison is false and the loop does not
			// run. Null entries written for empty paint slots are still added, which keeps the
			// paint entries aligned by index.
			for (int i = 0; i < texturepaintdata?.Length; i++)
			{
				texturepaintdata[i].Deserialize(out TexturePaintData texturePaintData);
				// 컴포넌트 이외의 모델러의 상태에 연결되는 객체를 초기화한다.
				texturePaintData?.UpdateLinkSync(modelerMesh);
				modelerMesh.texturepaintdata.Add(texturePaintData);
			}

			// options
			options.Deserialize(ref modelerMesh.localOptions);
		}
	}
}
