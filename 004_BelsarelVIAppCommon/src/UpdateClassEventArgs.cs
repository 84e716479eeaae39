using System;

namespace Belsarel.VI.App.Common
{
    /// <summary>
    /// クラスの更新を表すイベント引数
    /// </summary>
    public class UpdateClassEventArgs : UpdateTaskEventArgs
    {
        /// <summary>
        /// 更新を伴うクラスデータ
        /// </summary>
        public ClassData ClassData { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="updateTypes">更新種類</param>
        /// <param name="taskData">更新を伴うタスクデータ</param>
        /// <param name="classData">更新を伴うクラスデータ</param>
        public UpdateClassEventArgs(UpdateTaskEventArgs.UpdateTypes updateTypes, TaskData taskData, ClassData? classData)
            : base(updateTypes, taskData)
        {
            // classData is declared nullable but is required. AffectResult stays false, because
            // the base constructor is called without it.
            this.ClassData = classData ?? throw new ArgumentNullException("更新されたクラスデータがnullです");
        }
    }
}
