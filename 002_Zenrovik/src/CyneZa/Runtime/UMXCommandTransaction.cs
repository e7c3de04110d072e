using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	/// A command that represents a group of commands.
	/// </summary>
	internal sealed class UMXCommandTransaction : UMXCommand, ICommandTransaction, ICommandGroup
	{
		private ObservableCollection<ICommand> commandList;
		[UnityEngine.SerializeReference]
		private ICommand[] commands;
		private bool isDisposed;

		/// <summary>
		/// Adds the specified command to the composite command.
		/// </summary>
		/// <param name="command">The command to add.</param>
		public void Add(ICommand command)
		{
			this.CommandList.Add(command);
		}

		/// <summary>
		/// Determines whether the specified <see cref="ICommand"/> is contained within the composite command.
		/// </summary>
		/// <param name="command">The command to test.</param>
		/// <returns>true if <paramref name="command"/> is contained within the composite command; otherwise, false.</returns>
		public bool Contains(ICommand command)
		{
			return this.CommandList.Contains(command);
		}

		/// <summary>
		/// Indicates that the command transaction was successful and ready to commit.
		/// </summary>
		public void Commit()
		{
			if (isDisposed)
			{
				throw new System.ObjectDisposedException("Cannot access a disposed object");
			}
			UMXCommandService.CommitTransaction(this);
		}

		/// <summary>
		/// Indicates that the command transaction was unsuccessful and ready to roll back.
		/// </summary>
		public void Rollback()
		{
			if (isDisposed)
			{
				throw new System.ObjectDisposedException("Cannot access a disposed object");
			}
			var commandContext = new UMXCommandContext { Root = this, Application = UMXCommandService.Application };
			OnUndo(commandContext);
			UMXCommandService.RollbackTransaction(this);
		}

		public void Dispose()
		{
			if (isDisposed)
			{
				throw new System.ObjectDisposedException("Cannot access a disposed object");
			}
			isDisposed = true;
		}

		/// <summary>
		/// Gets whether the transaction contains any commands.
		/// </summary>
		public bool IsModified
		{
			get
			{
				return this.CommandList.Any();
			}
		}

		IList<ICommand> CommandList
		{
			get
			{
				return this.commandList ?? (this.commandList = new ObservableCollection<ICommand>(this.commands ?? new ICommand[0]));
			}
		}

		IEnumerable<ICommand> ICommandGroup.Commands
		{
			get
			{
				return this.CommandList;
			}
		}

		/// <summary>
		/// Called before the command instance will be serialized.
		/// </summary>
		protected override void OnBeforeSerialize()
		{
			commands = this.CommandList.ToArray();
			base.OnBeforeSerialize();
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		/// <param name="commandContext">The command context.</param>
		protected override void OnExecute(UMXCommandContext commandContext)
		{
			foreach (var command in this.CommandList)
			{
				command.Execute(commandContext);
			}
		}

		/// <summary>
		/// Undoes the command.
		/// </summary>
		/// <param name="commandContext">The command context.</param>
		protected override void OnUndo(UMXCommandContext commandContext)
		{
			for (int i = this.CommandList.Count - 1; i >= 0; --i)
			{
				this.CommandList[i].Undo(commandContext);
			}
		}
	}
}
