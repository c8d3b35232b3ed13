/*
 * Polls the coin balance every frame and rewrites coinsText only when the value differs.
 */
using UnityEngine;
using UnityEngine.UI;


public class CurrencyUpdater : MonoBehaviour
{
	public Text coinsText;
	/// <summary>
	/// Starting at -1 forces the first Update to write the text.
	/// </summary>
	int _coinsValue = -1;



	void Update()
	{
		if (_coinsValue != GameData.Instance.getCoins())
		{
			_coinsValue = GameData.Instance.getCoins();
			coinsText.text = string.Empty + _coinsValue;
		}
	}
}
