/*
 * Loads a dacpac file and, depending on two flags, generates a deployment script for the named
 * database, deploys the package to it, or both, always with one fixed set of options. The options
 * and listeners are set up before the package is loaded. The script is generated before
 * deployment, so it reflects the database state before any changes are made.
 */
using System;
using Microsoft.SqlServer.Dac;

namespace dornenix
{
	public static class DacpacHelper
	{
		#region Методы (основные)
		/// <summary>Установка данных по Dacpac-файлу.</summary>
		/// <param name="connectionString">Строка подключения.</param>
		/// <param name="databaseName">Имя базы данных.</param>
		/// <param name="dacpacName">Путь к Dacpac-файлу.</param>
		/// <param name="onProgress">Слушатель прогресса.</param>
		/// <param name="onMessage">Слушатель сообщений.</param>
		/// <param name="generateDeployScript">Признак генерации скрипта установки.</param>
		/// <param name="deploy">Признак необходимости фактической установки данных (если значение ложно, то данные НЕ будут установлены).</param>
		/// <returns>Строка с текстом скрипта установки данных, либо <c>null</c>.</returns>
		public static string Deploy(string connectionString, string databaseName, string dacpacName, Action<DacProgressEventArgs> onProgress = null, Action<DacMessageEventArgs> onMessage = null, bool generateDeployScript = false, bool deploy = true)
		{
			// These options let deployment go on despite possible data loss, drift or verification
			// errors. They never drop target objects that are absent from the package, and they
			// ignore many physical and formatting differences.
			var mOptions = new DacDeployOptions
			{
				BlockOnPossibleDataLoss = false,
				GenerateSmartDefaults = true,
				AllowDropBlockingAssemblies = true,
				AllowIncompatiblePlatform = true,
				BlockWhenDriftDetected = false,
				TreatVerificationErrorsAsWarnings = true,
				DropConstraintsNotInSource = false,
				DropDmlTriggersNotInSource = false,
				DropObjectsNotInSource = false,
				DropIndexesNotInSource = false,
				DropExtendedPropertiesNotInSource = false,
				DropPermissionsNotInSource = false,
				DropRoleMembersNotInSource = false,
				DropStatisticsNotInSource = false,
				IgnoreWithNocheckOnCheckConstraints = true,
				IgnoreWithNocheckOnForeignKeys = true,
				IncludeCompositeObjects = false,
				ScriptDatabaseOptions = false,
				DisableAndReenableDdlTriggers = false,
				DoNotAlterChangeDataCaptureObjects = false,
				DoNotAlterReplicatedObjects = false,
				VerifyDeployment = false,
				PopulateFilesOnFileGroups = true,
				ScriptRefreshModule = true,
				ScriptNewConstraintValidation = true,
				UnmodifiableObjectWarnings = true,
				VerifyCollationCompatibility = false,
				IgnoreAnsiNulls = true,
				IgnoreCryptographicProviderFilePath = true,
				IgnoreFileAndLogFilePath = true,
				IgnoreFileSize = true,
				IgnoreFilegroupPlacement = true,
				IgnoreFillFactor = true,
				IgnoreFullTextCatalogFilePath = true,
				IgnoreIndexPadding = true,
				IgnoreKeywordCasing = true,
				IgnoreLoginSids = true,
				IgnoreObjectPlacementOnPartitionScheme = true,
				IgnoreQuotedIdentifiers = true,
				IgnoreRouteLifetime = true,
				IgnoreRoleMembership = true,
				IgnoreSemicolonBetweenStatements = true,
				IgnoreWhitespace = true
			};
			// Задание времени ожидания выполнения команд.
			mOptions.CommandTimeout *= 100;
			// The listeners are attached to this instance before either operation runs, so they
			// receive events from both script generation and deployment.
			var mDacServices = new DacServices(connectionString);

			// Слушатель прогресса.
			if (onProgress != null)
			{
				// Each handler passes on only the event arguments and drops the sender.
				mDacServices.ProgressChanged += (s, e) => { onProgress(e); };
			}

			// Слушатель сообщений.
			if (onMessage != null)
			{
				mDacServices.Message += (s, e) => { onMessage(e); };
			}

			// This stays null unless generateDeployScript is true.
			string mResult = null;

			// The package is disposed after both steps, even if one of them throws.
			using (DacPackage mDacPackage = DacPackage.Load(dacpacName))
			{
				// Генерация скрипта установки данных.
				if (generateDeployScript) { mResult = mDacServices.GenerateDeployScript(mDacPackage, databaseName, options: mOptions); }

				// The true argument allows an existing database to be upgraded. If both flags are
				// false, the method only loads the package and returns null.
				if (deploy)
				{
					// Установка данных.
					mDacServices.Deploy(mDacPackage, databaseName, true, options: mOptions);
				}
			}

			return mResult;
		}
		#endregion
	}
}
