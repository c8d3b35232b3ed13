/// <summary>
/// Interface determining initializable objects.
/// All instances should use this interface if additional functionality
/// is needed when they are fully initialized
///</summary>
public interface IInitializable {

    /// <summary>
    /// Called when the implementing object is fully initialized, for work that needs the rest of
    /// the object in place.
    /// </summary>
    void Init();
}
