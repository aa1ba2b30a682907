using UnityEngine;
using System;
/// <summary>
/// базовый класс, отвечающий за передвижения юнита
/// </summary>
public class Mover : DamageDealer
{
    /// <summary>
    /// возможные анимации
    /// </summary>
    public enum anim {
        _default = 0, 
        walk,
        hit,
        stay
    }
    /// <summary>
    /// возможные направления анимации
    /// </summary>
    public enum direct {
        _up,
        _side,
        _down
    }


    /// <summary>
    /// transfrom Transsform текущего объекта, просто сокращение
    /// </summary>
    protected Transform trans;
    /// <summary>
    /// atr для реверса от pubilc bool
    /// </summary>
    public bool _reverted = false;
    /// <summary>
    /// текущая анимация
    /// </summary>
    protected anim curAnimation;
    /// <summary>
    /// текущее направление анимации
    /// </summary>
    public direct curDirection = direct._down;
    /// <summary>
    /// компонент для доступа к анимациям и параметрам
    /// </summary>
    Animator animator;
    /// <summary>
    /// скорость движения юнита
    /// </summary>
    public float scale = 1;
    public MeleeData data {
        get {return _data as MeleeData; }
    }

    public UnitComponent unitComponent { get; protected set; }

    /// <summary>
    /// метод вызывается при инициализации объекта
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        //сохроняем компоненты, чтобы впоследствии дешевле к ним было обратиться
        trans = transform;
        animator = GetComponent<Animator>();
        unitComponent = GetComponent<UnitComponent>();
        //переводим юнита в анимацию ожидания и вниз лицом
        changeAnim(Mover.anim.stay);

        // Tilts reverted units to the fixed camera-facing angle.
        if (_reverted)
            transform.eulerAngles = new Vector3(-48f, 45f, 0f);
    }
    /// <summary>
    /// метод вызывается при начале жизни объекта,выполняется один раз
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }


    /// <summary>
    /// метод для движения к точке point
    /// </summary>
    /// <param name="point">нужная точка</param>
    public virtual void MoveTo(Vector3 point)
    {
        changeAnim(anim.walk);
        //плавное перемещение
        trans.position = Vector3.MoveTowards(trans.position, point, Time.deltaTime * data.moveSpeed);
    }
    /// <summary>
    /// метод для прыжка в точку point
    /// </summary>
    /// <param name="point">нужная точка</param>
    public virtual void JumpTo(Vector3 point, Vector3 startPoint)
    {
        changeAnim(anim.walk);
        //плавное перемещение
        Vector3 newPoint = Vector3.MoveTowards(trans.position, point, Time.deltaTime * data.moveSpeed * 3f);
        float dist = Vector2.Distance(new Vector2(point.x, point.z), new Vector2(trans.position.x, trans.position.z));
        float full = Vector2.Distance(new Vector2(point.x, point.z), new Vector2(startPoint.x, startPoint.z));
        //высчитываем высоту юнита по дуге от точки старта до точки прыжка, с высшей точкой 1.5
        newPoint.y = Mathf.Sin (Mathf.PI * dist / full) * 1.5f;
        trans.position = newPoint;
    }
    /// <summary>
    /// метод для подсчета угла между текущим положением и позицией в которую идем
    /// </summary>
    /// <param name="targPosition">позиция в которую идем</param>
    public void CheckAnimDirection(Vector3 targPosition)
    {
        //перекидываем позиции в локальные координаты, без учета вращения объектов
        Vector3 posVec = Quaternion.Euler(new Vector3(0, 226, 0)) * (targPosition - trans.position);


        //расчитываем угол между ними, и применяем нужную анимацию
        float angle = Mathf.Atan2(posVec.z, posVec.x);

        // A negative angle means facing the other side; the same clip is used and the model is
        // flipped 180 degrees.
        revert = angle < 0;
        angle = Mathf.Abs(angle);
        // Bands in radians: under 1.25 is up, 1.25 to 2 is side, above 2 down (at most pi).
        if (angle < 1.25)
            changeAnimDirection(direct._up);
        else if (angle < 2)
            changeAnimDirection(direct._side);
        else
            changeAnimDirection(direct._down);

    }
    /// <summary>
    /// метод вызываемый для изменения анимации юнита
    /// </summary>
    /// <param name="animId">id анимации</param>
    public void changeAnim(anim animId)
    {
        // Hit is allowed to replay so consecutive attacks each restart the clip.
        if(animId == curAnimation && animId != anim.hit)
            return;
        //устанавливаем переданную анимацию текущей
        curAnimation = animId;

        //если анимация хита, то надо определить какая именно это будет анимация, чтобы каждый юнит бил немного по разному
        if(animId == anim.hit)
            animator.SetFloat("hitSwitch", UnityEngine.Random.value);


        //проигрываем анимацию вдруг случилось изменение не только анимации, но и направления
        playAnim(curAnimation+""+ curDirection, curAnimation == anim.walk ? data.moveSpeed * scale : 1, curAnimation != anim.hit);
    }
    /// <summary>
    /// метод вызываемый при измении направления анимации
    /// </summary>
    /// <param name="dirId">id анимации</param>
    public virtual void changeAnimDirection(direct dirId)
    {
        if(dirId == curDirection)
            return;
        //устанавливаем переданное направление текущим
        curDirection = dirId;
        //проигрываем анимацию вдруг случилось изменение не только направления, но и анимации
        playAnim(curAnimation + "" + curDirection, curAnimation == anim.walk ? data.moveSpeed * scale : 1, curAnimation != anim.hit);
    }
    /// <summary>
    /// метод, проигрывающий анимацию по её названию
    /// </summary>
    /// <param name="animName">название анимации</param>
    protected void playAnim(string animName, float speed, bool random)
    {
        // Playback speed is halfway between normal and the requested value, e.g. move speed 3
        // gives 2.
        animator.speed = Mathf.Lerp(1f, speed, .5f);
        // A random start offset desynchronises identical units; hits always start from the
        // beginning.
        animator.CrossFade(animName, 0, 0, random ? UnityEngine.Random.value : 0);
    }
    /// <summary>
    /// атрибут public bool для реверса
    /// </summary>
    protected virtual bool revert 
    { 
        get {return _reverted;}
        set 
        {
            if(_reverted == value)
                return;
            // Flipping turns the model around instead of using mirrored clips; the setter only
            // rotates on a real change so it never double-flips.
            trans.Rotate(new Vector3(0, 180, 0));
            _reverted = value;            
        }
    }
}
