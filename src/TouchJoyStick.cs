using System.Reflection;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class TouchJoyStick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    GameObject JoyStickPrefab = null;

    /// <summary>
    /// Shared across all instances: counts every joystick currently alive.
    /// </summary>
    public static int amountOfJoysticks = 0;

    Dictionary<int, GameObject> JoySticks = new Dictionary<int, GameObject>();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
    public void OnPointerDown(PointerEventData data)
    {
        print("Pointer Down");
        // Only pointer ids 0 and 1 get a joystick; mouse ids are negative in Unity, so they pass
        // this check too.
        if (data.pointerId > 1) return;     //если больше 2 джойстиков не создавать
        GameObject JoySt = GamePrefabBatcher.GetInstance(JoyStickPrefab, transform, data.position);     //создаем джостик
        // Add throws if this pointer id already has a joystick.
        JoySticks.Add(data.pointerId, JoySt);   //добавляем id указателя и джойстик  в словарь
        JoystickController control = JoySt.GetComponentInChildren<JoystickController>();  //получаем контроллер джойстика              
        control.setAxis(data.pointerId);
        amountOfJoysticks++;
    }

    public void OnPointerUp(PointerEventData data)
    {
        print("Pointer UP");
        if (data.pointerId > 1) return;       //обрабатываем только первые 2 указателя
        // The indexer throws if no joystick was added for this id, so up-events must pair with
        // down-events.
        GameObject JoySt = JoySticks[data.pointerId];       //получаем джойстик по id                      
        JoySticks.Remove(data.pointerId);       //удаляем джойстик из словаря
        GamePrefabBatcher.Destroy(JoySt);       //уничтожаем джойстик
        amountOfJoysticks--;
    }

}
