// Stand-in for Unity's ISerializationCallbackReceiver: JsonUtility and Instantiate call it around (de)serialising.
namespace UnityEngine
{
	public partial interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
