/*
 * A small bottom-right notice window whose constructor shows one of two texts chosen by win_state:
 * 1 shows text1, 2 shows text2, and any other value keeps the visibility set in the markup.
 * ShowMessage places and shows it, the cancel button closes it, and pressing the left mouse button
 * on the grid drags it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SmartEngineTray.Views.GPUWindows
{
    /// <summary>
    /// 占用独显问题弹出窗口
    /// </summary>
    public partial class GPUTipsWindow : Window
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public GPUTipsWindow(int win_state)
        {
            InitializeComponent();

            if (win_state == 1)
            {
                text1.Visibility = Visibility.Visible;
                text2.Visibility = Visibility.Hidden;
            }
            else if (win_state == 2)
            {
                text1.Visibility = Visibility.Hidden;
                text2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 显示消息框
        /// </summary>
        public void ShowMessage()
        {
            try
            {
                // Same placement as the process window: 10 px from the right and 30 px above the
                // bottom of the work area.
                Left = SystemParameters.WorkArea.Right - Width - 10;
                Top = SystemParameters.WorkArea.Bottom - Height - 30;

                Show();
                Activate();
            }
            catch (Exception ex)
            {
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 鼠标左键按下事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
