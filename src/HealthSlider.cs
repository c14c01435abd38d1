/*
 * Every frame, fills the ScaleToMiddleSlider on this object with the health manager's health as a
 * fraction of its maximum.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityTemplateProjects;

public class HealthSlider : MonoBehaviour
{
    [SerializeField] private HealthManager healthManager;

    private ScaleToMiddleSlider healthSlider;

    private void Start()
    {
        healthSlider = GetComponent<ScaleToMiddleSlider>();
    }

    private void Update()
    {
        healthSlider.Value = healthManager.health / healthManager.maxHealth;
    }
}
