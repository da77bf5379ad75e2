/*
 * Base class for view components. Awake finds the scene's SceneController and throws if there is
 * none. OnEnable and OnDisable attach and detach the derived AfterViewLoad and BeforeViewUnload
 * handlers to its events, and Update sends the Escape key to OnBackView.
 */
using UnityEngine;

//所有ViewContriller的抽象接口
public abstract class ViewController : MonoBehaviour
{
    //场景控制器
    protected SceneController sceneController;

    //Awake方法（自动调用，无需自己调用）
    protected virtual void Awake()
    {
        //获取场景控制器
        sceneController = FindObjectOfType<SceneController>();

        //抛出没有获取场景控制器的异常
        if (!sceneController)
        {
            throw new UnityException("Scene Controller could not be found, ensure that it exists in the MainView scene.");
        }
    }

    //检测按键事件
    protected virtual void Update()
    {
        // The inner checks run only on the frame Escape goes down, when GetKey(Escape) is also
        // true, so OnBackView runs and holding Menu at the same time quits.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if (Input.GetKey(KeyCode.Home)) { }

            if (Input.GetKey(KeyCode.Escape))
            {
                OnBackView();
            }
            if (Input.GetKey(KeyCode.Menu))
            {
                Application.Quit();
            }
        }
    }

    //【事件响应】（当组件被激活后执行，初始化时也会执行）
    void OnEnable()
    {
        //绑定事件
        sceneController.BeforeViewUnload += BeforeViewUnload;
        // Relies on sceneController having been set in Awake, which runs before OnEnable, so a
        // derived Awake override must call base.Awake.
        sceneController.AfterViewLoad += AfterViewLoad;
    }

    //【事件响应】（当组件被禁用后执行）
    void OnDisable()
    {
        //解绑事件
        sceneController.BeforeViewUnload -= BeforeViewUnload;
        sceneController.AfterViewLoad -= AfterViewLoad;
    }

    //视图载入后执行（抽象方法，由派生类实现）
    protected abstract void AfterViewLoad();

    //视图卸载前执行（抽象方法，由派生类实现）
    protected abstract void BeforeViewUnload();

    //返回视图执行（抽象方法，由派生类实现）
    protected abstract void OnBackView();
}
