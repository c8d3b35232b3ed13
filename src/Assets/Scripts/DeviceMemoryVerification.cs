using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Checks device RAM against a minimum once, and raises OnInsufficientMemory when the device has
/// less.
/// </summary>
public class DeviceMemoryVerification : MonoBehaviour
{
    [Header("Main settings")]
    [SerializeField]
    [Range(500f, 30000f)]
    private int minimumMemoryRequirements;
    [SerializeField]
    [Tooltip("If it's active memory requirements will be from variable even if SWRVE is active")]
    private bool forceMemoryRequirements;
    private int currentDeviceMemorySize;
    private bool isRequirementsMet;
    private bool isRequirementCalculate;

    public bool IsRequirementsMet => isRequirementsMet;

    private static DeviceMemoryVerification instance;
    public static DeviceMemoryVerification Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<DeviceMemoryVerification>();
            }
            return instance;
        }
    }

    [SerializeField]
    private UnityEvent OnInsufficientMemory;

    public void CheckMemoryRequirementsForUserDevice(int memoryReqirementsFromSwrve)
    {
        // Runs once; later calls are ignored until CloseApplication resets the flag.
        if(!isRequirementCalculate)
        {
            isRequirementCalculate = true;
            CheckDeviceMemorySize();
            CalculateRequirements(memoryReqirementsFromSwrve);
        }
     
    }

    /// <summary>
    /// if forceMemoryRequirements is false  minimumMemoryRequirements variable will atribute with memory requirements from Swrve, in other case local variable will be used
    /// </summary>
    private void CalculateRequirements(int memoryReqirementsFromSwrve)
    {
        // The SWRVE value replaces the serialized minimum unless forceMemoryRequirements is set.
        // Both are in megabytes, as is SystemInfo.systemMemorySize.
        if (!forceMemoryRequirements)
        {
            minimumMemoryRequirements = memoryReqirementsFromSwrve;
        }

        // Equal memory passes. A 2048 requirement on a 1536 MB device fails, and a 2048 MB device
        // passes.
        if (minimumMemoryRequirements > currentDeviceMemorySize)
        {
            isRequirementsMet = false;
            OnInsufficientMemory.Invoke(); // On this Event subscribe methods that shows some kind info popups message about bad device and when complite pops invoke CloseApplication method
        }
        else
        {
            isRequirementsMet = true;
        }
    }
    /// <summary>
    /// SystemInfo.systemMemorySize - Only works if system memory is more then 500mb (source docs Unity)
    /// </summary>
    private void CheckDeviceMemorySize()
    {
        currentDeviceMemorySize = SystemInfo.systemMemorySize;
    }

    /// <summary>
    /// Method is used to close the game.For exemple on button click
    /// The method is used in the OnInsufficientMemory event
    /// </summary>
    public void CloseApplication()
    {
        // Reset so a later check runs again if the quit does not end the process.
        isRequirementCalculate = false;
        Application.Quit();
    }
}
