/*
 * Binds a slider to either the BGM or SFX volume in AudioManager: Init shows the current level,
 * then each slider change sets that volume and saves the audio settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class VolumeSliderUI : MonoBehaviour
{
    public enum VolumeType
    {
        BGM,
        SFX
    }

    [SerializeField] private Slider slider;
    [SerializeField] private VolumeType volumeType;

    public void Init()
    {
        float defaultValue =
            volumeType == VolumeType.BGM
            ? AudioManager.Instance.GetBGMVolume()
            : AudioManager.Instance.GetSFXVolume();
        // Sets the starting value silently so that no onValueChanged listener sets the volume and
        // saves during Init.
        slider.SetValueWithoutNotify(defaultValue);
        slider.onValueChanged.AddListener(OnSliderChanged);
    }

    private void OnSliderChanged(float value)
    {
        if (volumeType == VolumeType.BGM)
            AudioManager.Instance.SetBGMVolume(value);
        else
            AudioManager.Instance.SetSFXVolume(value);

        SaveManager.SaveAudioSettings();
    }
}
