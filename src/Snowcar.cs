using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Snowmobile variant of the ship with wheel steering, drift and particle effects.
/// </summary>
public class Snowcar : FlyingShip
{
    public EntityModeSwitcher Modes;                //Изменение свойств и поведения объекта
    public Animator Anims;                          //Управление анимацией снегомобиля
    public Transform[] FrontWheels;                 //Массив передних колес
    public ParticleSystem[] WheelParticles;         //Массив передних частиц колес
    private Vector3 speedVector;                    //Ссылка на вектор скорости
    private Vector3 lookVector;                     //Ссылка на вектор направления

    /// <summary>
    /// The reward handler is moved from the old port to the new one so a replaced port no longer
    /// drives this view.
    /// </summary>
    protected override EntityPort Port              //Отслеживание использованного порта
    {
        get { return base.Port; }
        set
        {
            if (base.Port != null)                  //Когда порт существует
                base.Port.OnRewardTaken -= OnTakeReward;    //Событие вызывается при получении награды
            base.Port = value;      //Базовый порт
            if (value == null) return;  //При отсутствии порта выходим
            value.OnRewardTaken += OnTakeReward;    //Ссылка на значение события приема награды
        }
    }

    private void OnTakeReward()                     //Когда получили награду
    {
        Anims.CrossFadeInFixedTime("Stay", 0.2f);   //Отображение анимации
        Modes.Mode = 0;                             //Режим для отображения
    }

    protected override void PathBegin()
    {
        Anims.CrossFadeInFixedTime("Load", 0.2f);   //Отображение анимации загрузки
        // Mode 1 on the way back, 2 when every port task is complete, otherwise 0.
        Modes.Mode = ((IsGoingBack) ? (1) : ((Port.IsAllCompleted()) ? (2) : (0)));    //Режим в зависимости от направления и готовности
        speedVector = Vector3.zero;                 //Обнуление векторов
        for (int i = FrontWheels.Length-1; i >= 0; i--) //Для всех передних колес
            FrontWheels[i].localRotation = Quaternion.identity;   //Сброс поворота колеса

        base.PathBegin();             //Начало выполнения скрипта клиентом
    }

    protected override void PathDone()  //Событие после пройденного пути
    {
        Modes.Mode = ((Port.IsAllCompleted()) ? (2) : (0)); //Указываем режим
        Anims.CrossFadeInFixedTime(((IsGoingBack) ? ("Move") : ((Port.IsAllCompleted()) ? ("Ready") : ("Stay"))), 0.1f); //Указываем анимации в зависимости от возвращения
        if (!IsGoingBack)               //Когда не возвращаемся
            foreach (var p in WheelParticles)   //В составе передних колес
                p.Stop();       //Указываем закрытие

        base.PathDone();        //Запускаем выполнение скрипта
    }

    protected override System.Collections.IEnumerator StartPathPrepareRoutine(Transform[] path)    //Ссылка на путь
    {
        yield return null;  //Выводим текущий кадр
        var animInfo = Anims.GetCurrentAnimatorStateInfo(0);        //Состояние текущей анимации
        // Waits for the rest of the current animation clip; at normalizedTime 0.4 of a 2 s clip
        // this is 1.2 s.
        yield return new WaitForSeconds((1f - animInfo.normalizedTime) * animInfo.length);  //Ожидание в секундах

        //Инициализация переменных
        lookVector = transform.forward;     //Обнуление взгляда
        // A small nonzero start velocity keeps LookRotation from receiving a zero vector on the
        // first move.
        speedVector = lookVector * 0.1f;    //Указание скорости

        foreach (var p in WheelParticles)   //Для всех частиц колес
            p.Play();   //Проигрывание
    }

    #region Movement

    protected override void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation) //Двигает корабль тот же метод из Vehicle.cs
    {
        Vector3 speedVector = _positionCurrent - _positionPrevious;     //Вычисления для плавности
        Vector3 speedNormal = speedVector.normalized;   //Проверка для разворотов
        Vector3 normalTangent = new Vector3(speedNormal.z, 0f, -speedNormal.x); //Переключаем оси координат

        //Вычисление текущей поправки для плавности
        this.speedVector = Vector3.Lerp(this.speedVector, speedVector, 0.05f);  //Сглаженная скорость
        // The sideways part of the smoothed speed is amplified 15 times and subtracted, which
        // makes the body swing out in turns.
        lookVector = Vector3.Lerp(lookVector, speedNormal - normalTangent * (Vector3.Dot(normalTangent, this.speedVector) * 15f), 0.2f); //Занос при повороте

        var quat = Quaternion.LookRotation(this.speedVector - normalTangent * (Vector3.Dot(normalTangent, this.speedVector) * 1f));   //Указание на направление при развороте
        for (int i = FrontWheels.Length-1; i >= 0; i--)
        {
            var wheel = FrontWheels[i];
            wheel.rotation = quat;
            // Wheel models face along local X, hence the extra 90 degree turn.
            wheel.Rotate(0f, 90f, 0f);   //Поправка по углам
        }

        // Emission reaches its cap of 25 once 60 times the per-frame step equals speed; half that
        // step gives 12.5.
        var rate = 25f * Mathf.Min(1f, (60f * speedVector.magnitude) / speed);  //Вычисление скорости

        for (int i = WheelParticles.Length-1; i >= 0; i--)
        {
            var p = WheelParticles[i];  //Проигрывание частиц
            p.emissionRate = rate;
        }

        _trans.localRotation = Quaternion.LookRotation(lookVector, Vector3.up); //Вращаем его так же как лодку
    }

    protected override bool UseOrientPath()
    {
        return true;
    }
    #endregion Movement
}
