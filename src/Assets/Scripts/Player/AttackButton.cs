/*
 * Hold-to-attack control for the player's AttackHandler. While the pointer is down and the Button
 * is interactable, each frame picks the closest target if targeting is allowed, and forces fire if
 * there is still no target. Releasing the pointer or disabling the object ends the hold; release
 * also clears forced fire.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class AttackButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
{
    private GameObject _player;
    private AttackHandler _attackHandler;
    private bool _attackPressed;
    private Button _button;
    private int _clickCount;

    private void Start()
    {
        _player = LevelController.Instance.player;
        _attackHandler = _player.GetComponent<AttackHandler>();
        _attackPressed = false;
        _button = GetComponent<Button>();
    }

    private void Update()
    {
        if (_attackPressed && _button.interactable)
        {
                attack();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Each press is counted in GameData here, separately from _clickCount.
        GameData.Instance.countAttackButtonUse();

        _attackPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        _attackPressed = false;
        _attackHandler.setForceFire(false);
    }

    private void attack()
    {
        // _clickCount grows once per held frame, not once per press; a one-second hold at 60 fps
        // adds 60.
        _clickCount++;

        if (!_attackHandler.preventAttacks)
        {
            if (_attackHandler.isTargetingAllowed())
            {
                if (_attackHandler.getTarget() == null || !_attackHandler.isFiring())
                {
                    _attackHandler.setClosestTarget();
                }

            }
            if (_attackHandler.getTarget() == null)
            {
                _attackHandler.setForceFire(true);
            }
        }
        else
        {
            _attackHandler.setForceFire(false);
        }
    }

    public int getClickCount()
    {
        return _clickCount;
    }

    public bool isPressed()
    {
        return _attackPressed && _button.interactable;
    }

    public void OnDisable()
    {
        _attackPressed = false;
    }
}
