/*
 * Packs a SourceMesh: its editable mesh data, its build version as text, and its rigging flag and
 * rigging data. Deserialize restores them in the same order onto an existing SourceMesh.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct SourceMeshDataPack
	{
		[Key(0)]
		public EdMeshDataPack edMesh;
		[Key(1)]
		public string         lastOperatedBuildVersion;
		[Key(2)]
		public bool           enableRiggingData;
		[Key(3)]
		public RiggingDataPack     riggingData;

		public void Serialize(SourceMesh sourceMesh)
		{
			edMesh.Serialize(sourceMesh.GetEdMesh());
			lastOperatedBuildVersion = sourceMesh.OperatedBuildVersion.ToString();
			enableRiggingData = sourceMesh.EnableRiggingData;
			riggingData.Serialize(sourceMesh.RiggingData);
		}

		internal void Deserialize(SourceMesh sourceMesh)
		{
			edMesh.Deserialize(sourceMesh.GetEdMesh());
			sourceMesh.OperatedBuildVersion.FromString(lastOperatedBuildVersion);
			// Rigging is switched on or off before riggingData is applied, and enabling it uses
			// the owning modeler's transform.
			if (enableRiggingData)
			{
				sourceMesh.EnableRigging(sourceMesh.GetModeler().transform, null, null);
			}
			else
			{
				sourceMesh.DisableRigging();
			}
			riggingData.Deserialize(sourceMesh.RiggingData);
		}
	}
}
