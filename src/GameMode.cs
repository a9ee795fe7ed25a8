/*
 * Shows only the Truba at index game.ui.chooseItem and tracks which of its first three buttons are
 * held. It plays one of that Truba's sounds, chosen from the held combination, when the microphone
 * input allows it. The auto and FX buttons toggle two reactive flags whose subscriptions swap the
 * button sprites, and FX also switches every AudioReverbFilter in the scene. Every subscription
 * goes into one CompositeDisposable, which OnDisable clears after stopping the recording; it then
 * stops all scene audio except sources named "click".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class GameMode : MonoBehaviour
{
    public Game game;
    
    [Header("Ресурсы и объекты")]
    public List<Truba> trubaList;
    public MicrophoneInput microphone;
    public Button autoBtn;
    public List<Sprite> autoBtnSpriteList;
    public Button fxBtn;
    public List<Sprite> fxBtnSpriteList;

    [Header("Параметры")] 
    public int numSnd = 0;
    public BoolReactiveProperty isAuto;
    public BoolReactiveProperty isFx;
    
    private bool[] isClickM;
    private Truba truba;
    
    private CompositeDisposable disposable;
    private int numSndOld;

    private void OnEnable()
    {
        disposable = new CompositeDisposable();
        
        foreach (var truba in trubaList)
        {
            truba.gameObject.SetActive(false);
        }

        this.truba = trubaList[game.ui.chooseItem];
        this.truba.gameObject.SetActive(true);
        
        this.isClickM = new bool[3];
        for (var i = 0; i < truba.btnList.Count; i++)
        {
            // The loop variable is copied so that each closure writes its own button's flag.
            var ii = i;
            
            this.truba.btnList[i]
                .OnPointerDownAsObservable()
                .Subscribe(_ => isClickM[ii] = true) 
                .AddTo(disposable);
            this.truba.btnList[i]
                .OnPointerUpAsObservable()
                .Subscribe(_ => isClickM[ii] = false)
                .AddTo(disposable);
        }

        autoBtn
            .OnClickAsObservable()
            .Subscribe(_ => isAuto.Value = !isAuto.Value)
            .AddTo(disposable);
        // A BoolReactiveProperty pushes its current value on subscribe, so the sprite is set right
        // away as well as on each toggle.
        isAuto
            .Subscribe(b => autoBtn.image.sprite = autoBtnSpriteList[b ? 1 : 0])
            .AddTo(disposable);

        fxBtn.OnClickAsObservable()
            .Subscribe(_ => isFx.Value = !isFx.Value)
            .AddTo(disposable);

        isFx
            .Subscribe(b =>
            {
                fxBtn.image.sprite = fxBtnSpriteList[b ? 1 : 0];

                var reverb = FindObjectsOfType<AudioReverbFilter>();
                foreach(var f in reverb)
                {
                    f.enabled = b;
                }
            })
            .AddTo(disposable);
        
        
        // Manual mode samples the latest loudness every 0.3 s. Above 10 it starts a sound without
        // stopping the others, unless button 0 is held alone.
        microphone.loudness
            .Sample(TimeSpan.FromSeconds(0.3f))
            .Where(x => (x > 10f) && ((!this.isClickM[0] || this.isClickM[1] || this.isClickM[2])) && !this.isAuto.Value)
            .Subscribe(
                _ =>
                {
                    // A held button adds 0 and a free one adds its weight of 3, 1 or 2; none held
                    // gives 6, only button 1 held gives 3+0+2 = 5, and all held give 0. Button 0
                    // held alone would give 3, which the filter excludes.
                    this.numSnd = (this.isClickM[0] ? 0 : 3) + (this.isClickM[1] ? 0 : 1) + (this.isClickM[2] ? 0 : 2);
                    
                    truba.sndList[this.numSnd].Play();
                    this.numSndOld = this.numSnd;
                }
            )
            .AddTo(disposable);
        
        // Auto mode ignores loudness. Every 0.1 s it stops all sounds and restarts the current
        // combination's sound if that sound has ended or the combination has changed.
        microphone.loudness
            .Sample(TimeSpan.FromSeconds(0.1f))
            .Where(x => this.isAuto.Value && ((!this.isClickM[0] || this.isClickM[1] || this.isClickM[2])))
            .Subscribe(
                _ =>
                {
                    this.numSnd = (this.isClickM[0] ? 0 : 3) + (this.isClickM[1] ? 0 : 1) + (this.isClickM[2] ? 0 : 2);

                    if (truba.sndList[this.numSnd].isPlaying == false || this.numSndOld != this.numSnd)
                    {
                        MuteAll();
                        truba.sndList[this.numSnd].Play();
                    }

                    this.numSndOld = this.numSnd;
                }
            )
            .AddTo(disposable);
        
        microphone.Record();
    }

    void MuteAll()
    {
        foreach (var snd in truba.sndList)
        {
            snd.Stop();
        }
    }

    private void OnDisable()
    {
        microphone.StopRecord();
        
        disposable.Clear();
        
        // Sources named "click" keep playing, which matches the GameObject name VSound gives its
        // tap clip.
        foreach (var audio in FindObjectsOfType<AudioSource>())
        {
            if (audio.name != "click")
            {
                audio.Stop();
            }
        }
    }
}
