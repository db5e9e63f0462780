/*
 * Plays a looping station guide sound for one guide plate at a time. A plate claims the sound, and
 * Update restarts playback at volume 0.15 while a user is set. The sound fades out when its user
 * stops it or becomes inactive.
 */
using UnityEngine;

public class StationGuideSeCtrl : SingletonBehaviourInScene<StationGuideSeCtrl> {
    [SerializeField]
    [Me(true)]
    AudioSource mStationGuideSe;
    GuidePlate mGuideSeUser;

    private void Update() {
        if (this.mGuideSeUser != null && mStationGuideSe.isPlaying == false) {
            this.mStationGuideSe.volume = 0.15f;
            this.mStationGuideSe.Play();
        }

        // An inactive user is dropped without calling StopGuidePlateGuideSe.
        if(this.mGuideSeUser != null && !this.mGuideSeUser.isActiveAndEnabled) {
            this.mGuideSeUser = null;
            KuuAudio.FadePauseAudio(this.mStationGuideSe, 1f);
        }
    }

    public void PlayGuidePlateGuideSe(GuidePlate user) {
        if(this.mGuideSeUser == null) {
            this.mGuideSeUser = user;
            return;
        }

        if(this.mGuideSeUser != user) {
            this.mGuideSeUser = user;
        }
    }

    public void StopGuidePlateGuideSe(GuidePlate user) {
        if(this.mGuideSeUser == user) {
            this.mGuideSeUser = null;
            KuuAudio.FadePauseAudio(this.mStationGuideSe, 1f);
        }
    }
}
