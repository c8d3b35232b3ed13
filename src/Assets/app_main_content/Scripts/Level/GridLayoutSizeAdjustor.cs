/*
 * Resizes a GridLayoutGroup's cells to fit the RectTransform's current size along the axes marked
 * adjustable, once in Start and every frame when dynamic is set. Cell size and spacing are cached
 * in Start, so an axis that is not adjustable keeps its Start value.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutSizeAdjustor : MonoBehaviour
{
	public bool dynamic;
	public bool adjustableX, adjustableY;
	public int rows, columns;

	private float width, height;
	private GridLayoutGroup gridLayoutGroup;
	private RectTransform rectTransform;
	private Vector2 cachedCellSize, cachedSpacing;
	private RectOffset cachedPadding;

	private void Start()
	{
		gridLayoutGroup = gameObject.GetComponent<GridLayoutGroup>();
		rectTransform = gameObject.GetComponent<RectTransform>();

		cachedCellSize = gridLayoutGroup.cellSize;
		cachedSpacing = gridLayoutGroup.spacing;
		cachedPadding = gridLayoutGroup.padding;

		if (adjustableX || adjustableY)
			UpdateGridSizes();
	}

	private void Update()
	{
		if (dynamic)
		{
			if (adjustableX || adjustableY)
				UpdateGridSizes();
		}
	}

	private void UpdateGridSizes()
	{
		float cellWidth = 0f, cellHeight = 0f;
		width = rectTransform.rect.width;
		height = rectTransform.rect.height;

		// columns must be above zero for this branch and rows above zero for the Y branch, since
		// each divides the free space by it.
		if (adjustableX)
			cellWidth = (width - cachedPadding.left - cachedPadding.right) / columns - columns * (cachedSpacing.x - 1);
		else
			cellWidth = cachedCellSize.x;

		if (adjustableY)
			cellHeight = (height - cachedPadding.top - cachedPadding.bottom) / rows - rows * (cachedSpacing.y - 1);
		else
			cellHeight = cachedCellSize.y;

		Vector2 newCellSize = new Vector2(cellWidth, cellHeight);
		gridLayoutGroup.cellSize = newCellSize;
	}
}
