using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles the body-part burst: it detaches from its parent, puts the parts back to their cached
/// pose and pushes them with the fatal hit impulse. After ScaleToZeroDelayTime plus
/// ScaleToZeroAnimTime it shrinks them, reattaches and deactivates itself.
/// </summary>
public class AddExplosionForce : MonoBehaviour
{
    //в этом объекте должны лежать дочерними элементами все объекты отлетающих кусков тела
    //используется для изменения их размера в зависимости от того когда произошла экплозия
    public Transform BodyPartsWrapper;
    //DefaultPRS - X-Pos Y-Rot Z-Scale
    //типа кэшируем исходники всех объектов, что имеют именение трансформа при первом запуске
    //чтоб можно было восстановить их при повторном запуске
    private System.Collections.Generic.List<DefaultTransform> DefaultPRS = new System.Collections.Generic.List<DefaultTransform>();

    private bool ParentInUse = true; //является дочерним для какого-то объекта или нет и надо ли его отделить перед взрывом
    public float RadiusMin = 5;
    public float RadiusMax = 5;
    public float PowerMin = 10;
    public float PowerMax = 10;
    public float ScaleToZeroDelayTime = 3f; //за сколько секунд начать уменьшать размер объекта секции до нуля
    public float ScaleToZeroAnimTime = 1f; //через сколько объект секции перестанет быть активым
    public Rigidbody[] bodyPartElements;
    private Coroutine scaleDownCoroutine;
    private WeaponIds fatalHitWeaponId = WeaponIds.NOT_SET;
    private string fatalHitSource = string.Empty;
    private Vector3 fatalHitVector = Vector3.zero;
    private Transform myParent = null;
    private float fatalHitMultiplier = 0;

    void Awake()
    {
        // The parent is taken once here, because Blast detaches the object; the same transform is
        // used to reattach it later.
        if (myParent == null)
        {
            myParent = gameObject.transform.parent;
        }

        if (myParent == null)
        {
            ParentInUse = false;
        }
    }
	
    void OnEnable()
    {
        // A non-null coroutine means an earlier run happened. The object may have been disabled
        // mid-shrink, so scales are put back before blasting again. DefaultPRS[i] must match child
        // i, so the child order must not change after the first run.
        if (scaleDownCoroutine != null)
        {
            if (ParentInUse)
            {
                gameObject.transform.parent = myParent;
            }

            StopCoroutine(scaleDownCoroutine);
            for (int i = 0; i < BodyPartsWrapper.childCount; i++)
            {
                BodyPartsWrapper.GetChild(i).localScale = DefaultPRS[i].DefaultScale;
            }
        }

        Blast();
    }

    //если объект был прицеплен к родителю, то обединяемся от него
    //обновляем позицию обертки объектов кусков тела
    //инициализируем положение кусков тела до взрыва(значения трансформ сохраненные при первом запуске скрипта)
    //запускаем выравнивание кусков когда они во взрывом не управляются
    //запускаем корутину для каждого объекта с созданием силы взрыва
    void Blast()
    {
        if (ParentInUse)
        {
            // Copy the parent's world position before detaching, so the burst starts where the
            // body was.
            gameObject.transform.position = myParent.transform.position;
        }

        gameObject.transform.parent = null;
        Initialization();
        scaleDownCoroutine = StartCoroutine(ScaleDownCoroutine(ScaleToZeroDelayTime));
        StartCoroutine(Explosion());
    }

    IEnumerator Explosion()
    {
        // The impulse is applied at the end of this frame, after Initialization has reset the
        // parts' transforms.
        yield return new WaitForEndOfFrame();
        Vector3 explosionPos = this.gameObject.transform.position;
        var radius = Random.Range(RadiusMin, RadiusMax);
        var power = Random.Range(PowerMin, PowerMax);


        // Grenade: (v/1000 + up*2) * 6 * 4, so v=(1000,0,0) gives (24,48,0). Other sources: v/500
        // * (FatalExplosionForce or 1) * 2 * 4, so v=(500,0,0) with no weapon gives (8,0,0).
        if (fatalHitSource == "GRENADE")
        {
            fatalHitVector /= 1000;
            fatalHitVector += Vector3.up * 2;
            fatalHitMultiplier = 6;
        }
        else
        {
            fatalHitVector /= 500;
            fatalHitMultiplier = 1;
            if (fatalHitWeaponId != WeaponIds.NOT_SET)
            {
                fatalHitMultiplier = (ListConfig<WeaponSpecs, WeaponIds>.getSpecs(fatalHitWeaponId).FatalExplosionForce);
            }
            fatalHitMultiplier *= 2;
        }

        foreach (var bodyPartElement in bodyPartElements)
        {
            if (bodyPartElement != null)
            {
                // A zero vector means no SetFatalHitPower call since the last reset, so no impulse
                // is applied; the grenade path always adds an upward part.
                if (fatalHitVector != Vector3.zero)
                {
                    bodyPartElement.AddForce(fatalHitVector * fatalHitMultiplier * 4F, ForceMode.Impulse);
                }
            }
        }

        // Cleared so a later enable without a new SetFatalHitPower call gets no leftover impulse.
        ResetFatalHitPower();
    }

    /// <summary>
    /// Must be called before the end of the frame in which the object is enabled, or Explosion has
    /// already read the values.
    /// </summary>
    public void SetFatalHitPower(Vector3 newFatalHitVector, string newFatalHitSource, WeaponIds newWeaponId = WeaponIds.NOT_SET)
    {
        fatalHitWeaponId = newWeaponId;
        fatalHitSource = newFatalHitSource;
        fatalHitVector = newFatalHitVector;
    }

    void ResetFatalHitPower()
    {
        fatalHitWeaponId = WeaponIds.NOT_SET;
        fatalHitSource = string.Empty;
        fatalHitVector = Vector3.zero;
        fatalHitMultiplier = 0;
    }

    //инициализируем положение кусков тела до взрыва(значения трансформ сохраненные при первом запуске скрипта)
    void Initialization()
    {
        // The first run caches every child's local pose; later runs restore it by the same index.
        if (DefaultPRS.Count > 0)
        {
            for (int i = 0; i < BodyPartsWrapper.childCount; i++)
            {
                Transform tr = BodyPartsWrapper.GetChild(i);
                DefaultTransform defTr = DefaultPRS[i];

                if (defTr != null)
                {
                    tr.localPosition = DefaultPRS[i].DefaultPosition;
                    tr.localRotation = DefaultPRS[i].DefaultRotation;
                    tr.localScale = DefaultPRS[i].DefaultScale;
                }
            }
        }
        else
        {
            for (int i = 0; i < BodyPartsWrapper.childCount; i++)
            {
                Transform tr = BodyPartsWrapper.GetChild(i);

                if (tr != null)
                {
                    DefaultPRS.Add(new DefaultTransform(tr.localPosition, tr.localRotation, tr.localScale));
                }
            }
        }
    }

    //через определенное время после взрыва меняем масштаб каждого объекта до нуля и скрываем 
    IEnumerator ScaleDownCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        float t = 0f;
        // Lerp clamps t, so the last step lands exactly at zero scale. If ScaleToZeroAnimTime is 0
        // the loop is skipped and scales stay as they are.
        while (t < ScaleToZeroAnimTime)
        {
            t += Time.deltaTime;

            for (int i = 0; i < BodyPartsWrapper.childCount; i++)
            {
                BodyPartsWrapper.GetChild(i).localScale = Vector3.Lerp(DefaultPRS[i].DefaultScale, Vector3.zero, t / ScaleToZeroAnimTime);
            }

            yield return new WaitForEndOfFrame();
        }

        // Reattach before deactivating, so the next OnEnable starts from under the parent.
        if (ParentInUse)
        {
            this.gameObject.transform.parent = myParent;
        }

        this.gameObject.SetActive(false);
    }

    //сохраняет позу объекта для первоначального состояния во время начального взрыва
    class DefaultTransform
    {
        public Vector3 DefaultPosition;
        public Quaternion DefaultRotation;
        public Vector3 DefaultScale;

        public DefaultTransform(Vector3 startPos, Quaternion startRot, Vector3 startScale)
        {
            DefaultPosition = startPos;
            DefaultRotation = startRot;
            DefaultScale = startScale;
        }
    }
}
