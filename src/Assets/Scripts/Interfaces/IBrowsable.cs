using UnityEngine;

/*
 * Interface for browsable elements used in game e.g. stats
 */
public interface IBrowsableElement {

    void SetActive(bool active);
    /// <summary>
    /// Separate from SetActive, so an element can be active while not browsable.
    /// </summary>
    void SetBrowsable(bool enabled);
    bool IsBrowsable();
    void SetLabel(string text);

    string CustomTag { get; }
}
