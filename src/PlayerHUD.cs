/*
 * Drives the top-of-screen HUD: a stage label, a timed message and two bars, player health and
 * boss. Each bar is drawn by growing a RectMask2D's right padding. Each Setup method caches a
 * width-per-point factor from the mask's canvas width and the maximum, and its Update method turns
 * missing health into padding, so Setup must run before Update. Messages are cleared by a
 * coroutine, and only the latest one keeps its timer.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Handles showing information at the top of the screen that player uses 
public class PlayerHUD : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI StageText;
    [SerializeField] private TextMeshProUGUI MessageText;
    
    [SerializeField] private RectMask2D HealthBarMask;
    [SerializeField] private RectMask2D BossBarMask;
    [SerializeField] private GameObject BossBarParent;

    private float cachedHBWidthFactor;
    private float cachedMaxHealthPoints;
    
    private float cachedBBWidthFactor;
    private float cachedBossMaxHealthPoints;
    
    private Coroutine currentMessageRoutine;

    void Awake()
    {
        if(!StageText || !HealthBarMask || !MessageText || !BossBarMask || !BossBarParent)
        {
            Debug.LogError("UI - One of fields are not set.");
        }
    }

    // Cache and recalculate needed variables everytime player health gets reset.
    public void SetupHealthBar (float InHealthPoints, float InMaxHealthPoints)
    {
        // Example: a canvas 200 units wide and 50 max health give 4 units per point.
        cachedHBWidthFactor = HealthBarMask.canvasRect.width / InMaxHealthPoints;
        cachedMaxHealthPoints = InMaxHealthPoints;
        UpdateHealthBar(InHealthPoints);
    }
    
    public void UpdateHealthBar(float InHealthPoints)
    {
        Vector4 newPadding = HealthBarMask.padding;
        // Padding z is the right edge. With the factor of 4 above and 30 health left, 20 missing
        // points hide 80 units, leaving 60% of the bar visible.
        newPadding.z = (cachedMaxHealthPoints - InHealthPoints) * cachedHBWidthFactor;
        HealthBarMask.padding = newPadding;
    }
    
    public void SetupBossBar (float InHealthPoints, float InMaxHealthPoints)
    {
        cachedBBWidthFactor = BossBarMask.canvasRect.width / InMaxHealthPoints;
        cachedBossMaxHealthPoints = InMaxHealthPoints;
        UpdateBossBar(InHealthPoints);
    }
    
    public void UpdateBossBar(float InHealthPoints)
    {
        // Any update reveals the boss bar, so only HideBossBar makes it go away.
        if(!BossBarParent.activeSelf)
        {
            BossBarParent.SetActive(true);
        }
        
        Vector4 newPadding = BossBarMask.padding;
        newPadding.z = (cachedBossMaxHealthPoints - InHealthPoints) * cachedBBWidthFactor;
        BossBarMask.padding = newPadding;
    }
    
    public void HideBossBar()
    {
        BossBarParent.SetActive(false);
    }

    public void UpdateStage(int InStage)
    {
        StageText?.SetText($"Stage: {InStage}");
    }

    public void UpdateMessage(string inMessage, float duration)
    {
        // If the previous message was shown less than given duration, stop that message and show new one.
        MessageText?.SetText(inMessage);
        // Stopping the pending clear keeps an older timer from blanking the new message early.
        if (currentMessageRoutine != null)
        {
            StopCoroutine(currentMessageRoutine);
        }
        currentMessageRoutine = StartCoroutine(StopMessage(duration));
    }
    IEnumerator StopMessage(float duration)
    {
        yield return new WaitForSeconds(duration);
        MessageText?.SetText("");
        // Clearing the handle tells UpdateMessage there is no timer left to stop.
        currentMessageRoutine = null;
    }
}
