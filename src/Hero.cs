using UnityEngine;
using System.Collections;
using Pathfinding;
using System.Collections.Generic;

/// <summary>
/// класс Героя, наследует Движение
/// </summary>
public class Hero : Mover {

    private bool collided = true;
    /// <summary>
    /// позиция в мире, куда надо двигаться
    /// </summary>
    public Vector3 movePoint;

    /// <summary>
    /// двигается ли герой сейчас или нет
    /// </summary>
    public bool moved = false;

    /// <summary>
    /// перестраивается ли путь сейчас или нет
    /// </summary>
    bool constructingPath = false;

    /// <summary>
    /// количество соприкосновений с полом, когда контактов == 0, значит игрок в воздухе
    /// </summary>
    int groundContacts = 0;
    /// <summary>
    /// массив точек, по которым идет персонаж
    /// </summary>
    Vector3[] path;

    /// <summary>
    /// текущая точка этого массива
    /// </summary>
    int curPoint;

    /// <summary>
    /// Помощник
    /// </summary>
    public Hero sidekick;
    private bool moveSidekick = true;
    protected override void Start()
    {
        base.Start();

        _data = (Item.GetAll<MeleeData>().Find(x => x.ID == 25));
    }


    /// <summary>
    /// Этот метод вызывается при отключении объекта
    /// </summary>
    void OnDisable()
    {
        // The loops end here, so their flags are cleared and the next move order starts them again.
        moved = false;
        constructingPath = false;
        StopAllCoroutines();
    }

    public void MoveToPoint(Vector3 point)
    {
        MoveToPoint(point, true, true, false);
    }
    /// <summary>
    /// метод, вызываемый при нажатии на кнопку мыши
    /// </summary>
    /// <param name="point">точка, куда надо идти</param>
    public void MoveToPoint(Vector3 point, bool instantPathConstruct, bool withSidekick = true, bool cutShort = true)
    {
        if (withSidekick && sidekick != null && sidekickCheck(point)) {
            sidekick.MoveToPoint(point, instantPathConstruct);
        }


        // Clicks closer than about 0.7 units (squared distance 0.5) are ignored, but the sidekick
        // has already been sent above.
        if ((point - transform.position).sqrMagnitude < .5f) {
            return;
        }
        movePoint = point;
        // The sidekick is only dragged along while walking when it was requested and exists; Stay
        // resets this flag.
        moveSidekick = withSidekick && sidekick != null;

        // A running rebuild loop already reads movePoint every half second, so a restart is only
        // forced when an instant rebuild is asked for.
        if (!constructingPath || instantPathConstruct) {
            // Started by name, so that stopping it by name ends the loop that runs.
            StopCoroutine("ConstructPathRoutine");
            StartCoroutine("ConstructPathRoutine", cutShort);
        }
    }

    /// <summary>
    /// корутина с циклом перестроения пути
    /// </summary>
    /// <returns></returns>
    IEnumerator ConstructPathRoutine(bool cutShort)
    {
        // The loop keeps re-planning from the current position every 0.5 s until Stay clears this
        // flag.
        constructingPath = true;
        while(constructingPath)
        {
            ConstructPath(cutShort);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// метод для перестроения пути, с текущей позиции на movePoint
    /// </summary>
    void ConstructPath(bool cutShort)
    {
        //создаем путь
        ABPath p = ABPath.Construct(transform.position, movePoint, OnPathCalculated, cutShort);
        // The path calls back into MoveToPoint when it is redirected, which may start the sidekick
        // and restart path construction.
        p.redirect = MoveToPoint;
        //ставим его на просчет
        AstarPath.StartPath(p);
    }

    /// <summary>
    /// метод, вызываемый после просчета пути
    /// </summary>
    /// <param name="p">просчитанный путь</param>
    public void OnPathCalculated(Path p)
    {
        // The callback can arrive after the object was destroyed; Unity's overloaded equality then
        // reports it as null.
        if(this == null)
            return;
        //получаем точки пути
        Modify.Smooth(p);
        // Replacing the array mid-walk is safe for MoveRoutine because curPoint is reset to the
        // start just below.
        path = p.vectorPath.ToArray();

        //курсор на начало
        curPoint = 0;

        //если мы не двигались до этого, запускаем сопрограмму для движения
        if(!moved)
            StartCoroutine(MoveRoutine());
    }

    /// <summary>
    /// сопрограмма для движения
    /// </summary>
    /// <returns>IEnumerator</returns>
    IEnumerator MoveRoutine()
    {
        moved = true;
        while(moved)
        {
            // Clamped so the final node is targeted repeatedly once curPoint reaches the end.
            int nextNodeIndex = Mathf.Min(path.Length - 1, curPoint + 1);
            // An empty path means nothing was found; stop after one frame.
            if (path.Length == 0)
            {
                yield return null;
                Stay();
                yield break;
            }
            // если дошли до цели то выходим из цикла движения
            if ((transform.position - path[Mathf.Max(path.Length, 1) - 1]).sqrMagnitude < 0.001f)
            {
                yield return null;
                Stay();
                yield break;
            }

            CheckAnimDirection(path[nextNodeIndex]);
            // двигаемся дальше
            MoveTo(path[nextNodeIndex]);
            if (moveSidekick) {
                // The sidekick is re-sent when it stands still or is heading somewhere else, and
                // cutShort lets it stop near the point rather than on it.
                if (!sidekick.moved || movePoint != sidekick.movePoint) {
                    //дефолтная ситуация, двигаемся рядом, но не в точке клика (для данного юнита)
                    if (sidekickCheck(movePoint)) {
                        sidekick.MoveToPoint(movePoint, true, true, true);
                    }
                }
            }


            // в таком варианте передвигаемся прыжками за узлом, то есть визуально объект двигается рывками, в отличии от варианта с MoveTowards
            if ((transform.position - path[nextNodeIndex]).sqrMagnitude < 0.001f)
                curPoint++;

            //ждем следующего кадра
            yield return null;
            //возвращаемся в начало цикла, дабы проверить или не пришли мы в конечную точку
        }
    }

    /// <summary>
    /// Остановка
    /// </summary>
    public void Stay()
    {
        moved = false;
        constructingPath = false;
        StopAllCoroutines();
        changeAnim(anim.stay);
        if (sidekick != null) {
            sidekick.Stay();
        }

        // Resets to the default so the next walk drags the sidekick along again if one exists.
        moveSidekick = sidekick != null;
    }

    /// <summary>
    /// Gizmo-рисовалка, для отладки, отображает путь, по которому идет юнит
    /// </summary>
    void OnDrawGizmos()
    {
        //проверка, вдруг геймобъект был активным, но его выключили, и путь больше не существует
        if(path == null)
            return;

        Gizmos.color = Color.white;

        //рисуем линии на всем пути юнита
        for(int i = 0; i < path.Length - 1; i++)
            Gizmos.DrawLine(path[i], path[i+1]);
    }

    #region event
    public void doAttack()
    {
        if (audio != null)
            audio.Play();
    }
    #endregion

    /// <summary>
    /// True only when the sidekick has fallen more than 2.5 units behind and this hero is nearer
    /// the target than the sidekick; requires sidekick to be non-null.
    /// </summary>
    private bool sidekickCheck(Vector3 point) {
        return (Vector3.Distance(transform.position, sidekick.transform.position) > 2.5f && Vector3.Distance(transform.position, point) < Vector3.Distance(sidekick.transform.position, point));
    }
}
