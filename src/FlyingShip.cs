using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Ship view at the port; the static instance always points at the most recently awakened ship, so
/// only one should exist in a scene.
/// </summary>
public class FlyingShip : Vehicle, IEntityView, IClickable
{
    //Отображение лодки в порту
    public static FlyingShip instance; //Для подбора всех ссылок на него в сцене
    [SerializeField] protected BezierPath pathFirst;    //Если первый путь стартует не с 0-го, то мы явно его определяем тут
    [SerializeField] protected ParticleSystem Effect;   //Эффект смерти корабля
    private EntityPort port;                            //Порт, в котором появляется корабль
    public float defaultSpeed = 5f;                     //Исходная скорость
    public float speedUpSpeed = 10f;                    //Скорость, при которой корабль бежит в порт
    private Vector3 lookVector;                         //Для определения направления взгляда корабля

    protected virtual EntityPort Port       //Свойство для связи
    {
        get { return port; }
        set { port = value; }
    }

    public override bool unlocked //Получить требования для того, чтобы корабль можно было разблокировать
    {
        // Unlocks once the player's level reaches the port's level; reading this before Init has
        // set Port will throw.
        get { return Port.Level <= Mimenia.SDK.Player.Current.level; } //Получить требуемый уровень
    }

    protected override void Awake() //Перед стартом
    {
        base.Awake();   //Начало выполнения скрипта клиентом
        // Start runs again after each completed player load so the effect state is reset for the
        // new data.
        Mimenia.SDK.Player.OnAfterLoaded += this.PlayerOnOnAfterLoaded;  //Подниматься после сборки игрока
        instance = this;    //Инициализация
    }

    public void Init(Mimenia.SDK.Entities.EntityBase _base, EntityData _data) //Реализация метода интерфейса IEntityView
    {
        Port = _base as EntityPort;  //Для дальнейших преобразований
    }

    public System.Collections.IEnumerator PlayEffect()
    {
        // The trail effect starts two seconds after the path begins, not together with the
        // movement.
        yield return new WaitForSeconds(2.0f);
        Effect.Play();    //Запуск эффекта на зад
    }

    protected void OnDestroy()
    {
        Port = null;            //Отвязываем порт
        Mimenia.SDK.Player.OnAfterLoaded -= this.PlayerOnOnAfterLoaded; //Отменить событие после загрузки
    }

    private void PlayerOnOnAfterLoaded(Mimenia.SDK.Player player, bool b)
    {
        // The flag is false for a load that has not finished; Start is only rerun for the finished
        // one.
        if (!b) return; //Если не закончилось
        Start();        //Запуск
    }

    protected override void Start()
    {
        base.Start();   //Начало выполнения скрипта клиентом
        Effect.Stop();  //Для плавности анимации
    }

    public void StartShip()
    {
        // Position is placed on the first node before Set so the ship does not jump from where it
        // last stood.
        transform.position = pathFirst[0];  //Определяется начальная позиция появления корабля
        Set(pathFirst.nodes);               //Определяется путь корабля
        StartCoroutine(ShowShip());         //Показать корабль на сцене
    }

    private System.Collections.IEnumerator ShowShip()
    {
        yield return new WaitForSeconds(2.0f);

        GameCamera.instance.Zoom(GameCamera.ZoomLevel.Near, false); //Приближается к кораблю для эффекта
        GameCamera.instance.Follow(transform);                      //Передача фокуса на текущий объект
        AudioController.Play("car_engine", transform);              //Играет звук

        // Subscribed per launch and removed in StopSound, so repeated launches do not stack
        // handlers.
        onReturn += StopSound;                                      //Остановить звук по возвращении
    }

    private void StopSound()                           //Закончить эффект
    {
        onReturn -= StopSound;                         //Закончить работу событий
        AudioController.Stop("car_engine");            //Закончить звук
    }

    #region IClickable

    public void OnTap() //Нажатия
    {
        // Taps are ignored while viewing another player's city or before Init has bound a port.
        if (!Mimenia.SDK.Player.Active.IsCurrent() || Port == null) return;  //Если не выполняется какое-либо условие
        if (!unlocked) return;  //Если мало уровня

        Port.OnSelect(true);    //Метод вызывается при доступности
    }

    #endregion IClickable

    #region Path & Movement

    protected override void PathBegin()
    {
        ToggleWiggle(false);    //Виляния
        ToggleTilt(false);      //Наклон
        StartCoroutine(PlayEffect());
        base.PathBegin();       //Начало выполнения скрипта клиентом
    }

    protected override void PathDone()
    {
        Effect.Stop();              //Закончить эффект заднего хода
        speed = defaultSpeed;       //Задается скорость базового хода
        ToggleWiggle(true);         //Проверка виляния
        // Arriving on the outward leg makes the ship available; finishing the way back only clears
        // the return flags.
        available = !IsGoingBack;   //Доступен, если не возвращается
        if (available)              //Проверяется доступность
        {
            OnReturn();             //Просчитывается событие при отправлении назад
            this.collider.enabled = true;   //Включается коллайдер
        }
        else
        {
            IsGoingBack = false;        //Указывается, что мы не собираемся вернуться
            IsPathReversed = false;     //Указывается, что путь не поменян
        }
    }
    #endregion Path & Movement

    #region MeatBall

    public void SpeedUp(EventHandler onReturn = null)   //Событие при возвращении назад
    {
        speed = speedUpSpeed;   //Отправка в порт на скоростном режиме
        // Jumps straight to the first node of the current path, skipping whatever part of the trip
        // remains.
        gameObject.transform.position = (path.nodes[0].position);   //Определяется нахождение на сцене
        Summon(onReturn);                                           //Вызывается корабль
        // Set after Summon so that Summon's own return time does not fire the return event.
        ReturnTime = -1;                                            //Не вызывать событие возращения
    }
    #endregion MeatBall

    protected override void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)    //Направление взгляда
    {
        Vector3 speedVector = _positionCurrent - _positionPrevious;     //Вектор скорости
        Vector3 speedNormal = speedVector.normalized;                   //Направление движения
        // A fixed 0.2 blend each frame gives frame-rate dependent turning; about 89% of a turn is
        // done after ten frames.
        lookVector = Vector3.Lerp(lookVector, speedNormal, 0.2f);       //Плавный поворот взгляда

        _trans.localRotation = Quaternion.LookRotation(lookVector, Vector3.up); //Вращение в составе сцены
    }
}
