using System.Drawing;

namespace ZALVARO
{
    /// <summary>
    /// UI元素的类型
    /// </summary>
    public enum UILayoutType
    {
        /// <summary>
        /// 无定义行为
        /// </summary>
        layoutNormal,

        /// <summary>
        /// BLANK LEFT
        /// </summary>
        layoutBL,

        /// <summary>
        /// NEW LINE
        /// </summary>
        layoutNL,
    }

    /// <summary>
    /// UI元素接口
    /// </summary>
    public interface IUiElement
    {
        int Id { get; set; }
        /// <summary>
        /// Fixed elements keep their size in ULayoutV and ULayoutH, and the others share the
        /// remaining space.
        /// </summary>
        bool Fixed { get; set; }
        Rectangle Bound { get; set; }
        bool Visible { get; set; }
        UILayoutType LayoutType { get; set; }
        /// <summary>
        /// 父对象
        /// </summary>
        /// <returns></returns>
        IUiElement Parent { get; set; }
        /// <summary>
        /// 绘图函数
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        void Draw(Graphics g, int x, int y);
        void DoMouseEvent(int x, int y, MouseEvent e);
        void MouseLeave();
        void MouseEnter();
        /// <summary>
        /// 转换为客户区坐标
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        Point ToClient(int x, int y);
        /// <summary>
        /// 改变大小
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        void Relayout(int x, int y, int cx, int cy);
        /// <summary>
        /// 刷新自身
        /// </summary>
        void Invalidate();
    }

    public enum MouseEvent
    {
        mouseDown,
        mouseUp,
        mouseMove,
        mouseClick,
        mouseDblClick,
        mouseWheelN,
        mouseWheelP
    }
}
