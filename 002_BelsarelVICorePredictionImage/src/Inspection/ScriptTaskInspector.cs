/*
 * Runs a configured script as a single pass/fail inspection and maps its boolean outcome to a
 * result string. For a TaskOutputList, Evaluate builds a parameter object of ScriptParameterType
 * and runs Script. For a ScriptTaskOutput, it reuses the stored script result. Both paths return
 * one item output wrapped in a TaskInspectionOutput, with true mapped to the first item's
 * MatchedValue and false to DefaultResult. Initialize must run before instances are built for the
 * static default to reach them, and Script and ScriptParameterType must be set before a
 * TaskOutputList is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Logging;
using Microsoft.CodeAnalysis.Scripting;

namespace Belsarel.VI.Core.Prediction.Image.Inspection
{
    /// <summary>
    /// スクリプトの判定クラスを表します。
    /// </summary>
    [DataContract]
    [KnownType(typeof(TaskInspectionItem))]
    [Serializable]
    public class ScriptTaskInspector : ITaskInspector
    {
        #region Static Fields and Constants

        /// <summary>
        /// Shared by every instance and set only through Initialize; until then it is null.
        /// </summary>
        private static string InnerDefaultResult;

        #endregion

        /// <summary>
        /// 判定の有効可否を取得または設定します。
        /// </summary>
        [DataMember(Name = "isEnabled")]
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// 既定の判定結果を取得または設定します。
        /// </summary>
        [DataMember(Name = "defaultResult")]
        public string DefaultResult
        {
            // Falls back to the static default when the field is null and caches it. An instance
            // built before Initialize("NG", ...) keeps a null field and returns NG on its first
            // read afterwards.
            get { return this._DefaultResult ?? (this._DefaultResult = InnerDefaultResult); }
            set { this._DefaultResult = value; }
        }

        private string _DefaultResult = InnerDefaultResult;

        /// <summary>
        /// 判定アイテムリストを取得します。
        /// </summary>
        public IReadOnlyList<ITaskInspectionItem> Items
        {
            get
            {
                // Reading Items changes state: a null or empty list gets one item with Id 1
                // holding a single ScriptInspectionItemCondition. After this, the Id lookups
                // during evaluation find a first item.
                if (this.InnerItems == null || !this.InnerItems.Any())
                {
                    if (this.InnerItems == null)
                    {
                        this.InnerItems = new List<ITaskInspectionItem>();
                    }

                    var item = new TaskInspectionItem { Id = 1 };
                    item.AppendCondition(new ScriptInspectionItemCondition());
                    this.InnerItems.Add(item);
                }
                return this.InnerItems;
            }
        }

        /// <summary>
        /// 判定条件リストを取得または設定します。
        /// </summary>
        [DataMember(Name = "items")]
        private List<ITaskInspectionItem> InnerItems = new List<ITaskInspectionItem>();

        /// <summary>
        /// 判定用のスクリプトを取得または設定します。
        /// </summary>
        [IgnoreDataMember]
        public Script Script { get; set; }

        /// <summary>
        /// スクリプト用のパラメータクラス型を取得または設定します。
        /// </summary>
        [IgnoreDataMember]
        public Type ScriptParameterType { get; set; }

        #region Constructors

        /// <summary>
        /// ScriptTaskInspectorクラスの新しいインスタンスを初期化します。
        /// </summary>
        public ScriptTaskInspector()
        {
            // Assigns through the setter, so the field holds whatever static default exists at
            // construction time.
            this.DefaultResult = InnerDefaultResult;
        }

        #endregion


        #region Methods

        /// <summary>
        /// 判定クラスを初期化します。
        /// </summary>
        public static void Initialize(string defaultResult, string defaultMatchedResult)
        {
            InnerDefaultResult = defaultResult;
            // Passes the matched-result default on to TaskInspectionItem.
            TaskInspectionItem.Initialize(defaultMatchedResult);
        }


        /// <summary>
        /// 指定の予測出力を評価し、指定の判定への評価結果を返します。
        /// </summary>
        /// <param name="taskOutput">タスクの予測出力。</param>
        /// <returns>指定の判定への評価結果。</returns>
        /// <exception cref="ArgumentNullException">
        /// taskOutputがnulのとき。
        /// </exception>
        public Output.ITaskInspectionOutput Evaluate(Output.ITaskOutput taskOutput)
        {
            Output.TaskInspectionItemOutput itemOutput = null;

            // Pattern checks choose the path: a list of task outputs runs the script, while an
            // output that already holds a script result is reused.
            if (taskOutput is Output.TaskOutputList taskOutputList)
            {
                // 推論処理の出力値から判定処理へ渡すパラメータを生成して、スクリプトを実行する。
                itemOutput = this.EvaluateImpl(taskOutputList);
            }
            else if (taskOutput is Output.ScriptTaskOutput scriptTaskOutput)
            {
                // スクリプト出力値から判定処理へ渡すパラメータを生成して、スクリプトを実行する。
                itemOutput = this.EvaluateImpl(scriptTaskOutput);
            }
            else
            {
                // Null and every other output type end here with ArgumentNullException, even when
                // the argument is not null.
                throw new ArgumentNullException(nameof(taskOutput));
            }

            // Only the script path yields null, when the script returns nothing; callers then get
            // no inspection output.
            if (itemOutput is null)
            {
                return null;
            }

            var items = new List<Output.ITaskInspectionItemOutput>
            {
                itemOutput
            };

            // With a single item, the item result is also the total result.
            return new Output.TaskInspectionOutput
            {
                TotalResult = itemOutput.Result,
                ItemOutputs = items,
                TaskInspector = this
            };
        }

        private Output.TaskInspectionItemOutput EvaluateImpl(Output.TaskOutputList output)
        {
            var scriptParameters = new Output.ScriptParameterOutput();

            // Order matters: ScriptParameterType needs a constructor taking the task outputs, the
            // collector and the extra parameters in this order, or CreateInstance throws.
            object[] scriptParametersObject = new object[]
            {
                output.TaskOutputs,
                scriptParameters,
                output.Parameters
            };

            try
            {
                // The cast fails if the type does not implement IScriptParameter; every failure in
                // this block is logged and rethrown.
                var instance = (IScriptParameter)Activator.CreateInstance(this.ScriptParameterType, scriptParametersObject);
                // Blocks until the script finishes. The collector was handed to the parameter
                // instance, so the dictionaries read from it afterwards hold whatever the script
                // added.
                var state = this.Script.RunAsync(instance).Result;

                // A null return means no verdict; a non-null value that is not a bool makes the
                // following cast throw.
                if (state.ReturnValue is null) return null;

                // スクリプトの戻り値bool値から判定結果を求める。
                var result = (bool)state.ReturnValue;

                // 検査項目条件1の判定結果の出力情報
                var itemConditionOutput = new Output.ScriptInspectionItemConditionOutput(result, scriptParameters.BlobsDictionary, scriptParameters.PointPairsDictionary, scriptParameters.LinePairsDictionary)
                {
                    Id = this.Items?[0]?.Conditions?[0]?.Id ?? default
                };

                // The single-entry list mirrors the fixed single item and condition that Items
                // provides.
                var itemConditionOutputs = new List<Output.ScriptInspectionItemConditionOutput> { itemConditionOutput };

                // 検査項目1の判定結果の出力情報
                var itemOutput = new Output.TaskInspectionItemOutput
                {
                    Id = this.Items?[0]?.Id ?? default,
                    ConditionOutputs = itemConditionOutputs,

                    // 検査項目1のスクリプト判定結果で、分岐値判定用の戻り値を判定
                    Result = result ? this.InnerItems?.FirstOrDefault()?.MatchedValue : this.DefaultResult
                };
                // Result maps true to the first item's MatchedValue and false to DefaultResult;
                // with MatchedValue OK and DefaultResult NG, a script returning false gives NG.
                return itemOutput;
            }
            catch (Microsoft.CodeAnalysis.Scripting.CompilationErrorException ex)
            {
                // Compilation failures get their own log message, so this clause must stay before
                // the general one.
                LogManager.Logger.Error($"判定スクリプトのコンパイル中にエラーが発生しました。", ex);
                // A bare throw rethrows with the original stack trace.
                throw;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"判定処理中にエラーが発生しました。", ex);
                // Rethrows after logging so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Used for ScriptTaskOutput, where no script runs and the stored first condition result is
        /// reused. A missing level throws ArgumentNullException, but an empty list still throws
        /// from indexing.
        /// </summary>
        private Output.TaskInspectionItemOutput EvaluateImpl(Output.ITaskOutput output)
        {
            // スクリプトの実行結果を取り出して、スクリプト判断結果を判定
            var result = output.InspectionOutput?.ItemOutputs?[0]?.ConditionOutputs?[0]?.Result ?? throw new ArgumentNullException();

            // 検査項目条件1の判定結果の出力情報
            var itemConditionOutput = new Output.TaskInspectionItemOutput
            {
                Id = this.Items?[0]?.Id ?? default,
                ConditionOutputs = output.InspectionOutput?.ItemOutputs?[0]?.ConditionOutputs,

                // 検査項目1のスクリプト判定結果で、分岐値判定用の戻り値を判定
                Result = result ? this.InnerItems.FirstOrDefault()?.MatchedValue : this.DefaultResult
            };
            // The source condition outputs become this item's conditions unchanged, while the Id
            // comes from Items, which may create the default item.
            return itemConditionOutput;
        }

        /// <summary>
        /// スクリプトの判定では判定アイテムの追加はサポートされていません。
        /// </summary>
        /// <param name="item">追加する判定アイテム情報。</param>
        public void AppendItem(ITaskInspectionItem item)
        {
            // The item list is fixed to the single default item, so every list edit is refused.
            throw new NotSupportedException();
        }

        /// <summary>
        /// スクリプトの判定では判定アイテムの削除はサポートされていません。
        /// </summary>
        /// <param name="item">削除する判定アイテム情報。</param>
        public void RemoveItem(ITaskInspectionItem item)
        {
            // Removing is refused for the same reason.
            throw new NotSupportedException();
        }

        /// <summary>
        /// スクリプトの判定では判定アイテムの移動はサポートされていません。
        /// </summary>
        /// <param name="item">上に移動する項目情報。</param>
        public void UpItem(ITaskInspectionItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// スクリプトの判定では判定アイテムの移動はサポートされていません。
        /// </summary>
        /// <param name="item">下に移動する項目情報。</param>
        public void DownItem(ITaskInspectionItem item)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
