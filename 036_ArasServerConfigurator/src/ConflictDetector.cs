/*
 * Finds sets of clause sources that cannot hold together, using a MiniSat-backed solver. It checks
 * the scope's own variables and rules first, then an expression against that scope. The
 * constructor converts the scope into clause sources once. GetConflicts lazily runs a worklist
 * search that grows a kept set one breaking clause at a time, locating each breaking clause by
 * halving the candidates, and yields each unsatisfiable set it finds. Results not marked optimal
 * are pruned by OptimizeConflict, and a set containing an earlier conflict is skipped. Dispose
 * releases the solver.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Aras.Server.Core.Configurator;

using Satsolver = MinisatSolver.NET.MinisatSolver;
using Stateshot = MinisatSolver.NET.ISolverStateSnapshot;

namespace Aras.Server.Configurator
{
	internal class ConflictDetector : IConflictDetector, IDisposable
	{
		#region Private Fields

		private readonly SatSolver						_solver;
		private readonly IEnumerable<ClauseSource>		_scopeSources;
		private readonly SatBooleanVariableContext		_booleanVariableContext;
		private readonly MissingTermsHunter				_missingTermsHunter;
		/// <summary>
		/// The scope viewed as a keyed store; GetConflicts reads from it the set of terms already
		/// known to be missing.
		/// </summary>
		private readonly IKeyedItemCollection<string, object> _cachedMissingTermsProvider;

		private bool									_disposed;

		#endregion	// Private Fields

		#region Construction

		internal ConflictDetector( Scope scope )
		{
			_solver = new SatSolver( new Satsolver() );
			_cachedMissingTermsProvider = scope;
			_booleanVariableContext = new SatBooleanVariableContext();
			_missingTermsHunter = new MissingTermsHunter( scope, _booleanVariableContext, false );
			var toClauseSourcesConverter = new ScopeToClauseSourcesConverter( scope, _booleanVariableContext, false );
			_scopeSources = toClauseSourcesConverter.GetClauseSources();
		}

		#endregion // Construction

		#region IConflictDetector Members

		public IEnumerable<IEnumerable<ClauseSource>> GetConflicts( ExpressionBase expression )
		{
			var scopeConflicts = new List<IEnumerable<ClauseSource>>();
			List<ClauseSource> clauseSources = new List<ClauseSource>( _scopeSources );
			// Scope-only pass: nothing is forced into the kept set. Each conflict is recorded in
			// scopeConflicts so the expression pass can filter against it.
			foreach( IEnumerable<ClauseSource> conflict in GetConflicts( clauseSources,
																		 new List<ClauseSource>(),
																		 scopeConflicts ) )
			{
				scopeConflicts.Add( conflict );
				yield return conflict;
			}

			if( expression != null )
			{
				// The expression is the one source forced into every kept set. Scope sources and
				// newly found missing-term sources are only candidates to join it.
				var clauseSource = new ExpressionClauseSource( expression, false );
				var newClauseSources = new List<ClauseSource> { clauseSource };
				var missingTermsSources = new List<ClauseSource>();

				// The cached set is copied so it stays unchanged. Add returning false also drops a
				// term that appears twice in the expression.
				var preparedTerms = new HashSet<ExpressionTerm>(_cachedMissingTermsProvider["ScopeMissingTermCacheKey2Scope"] as HashSet<ExpressionTerm> );
				foreach( MissingTermClauseSource missingTerm in _missingTermsHunter.GetMissingTermsClauseSources( clauseSource.Expression ) )
				{
					if( preparedTerms.Add( missingTerm.Term )  )
					{
						missingTermsSources.Add(missingTerm );
					}
				}

				var clausesToCheck = clauseSources.Concat( missingTermsSources ).ToList();
				foreach( IEnumerable<ClauseSource> conflict in GetConflicts( clausesToCheck,
																			 newClauseSources,
																			 scopeConflicts ) )
				{
					yield return conflict;
				}
			}
		}

		#endregion // IConflictDetector Members

		#region Private Methods

		private IEnumerable<IEnumerable<ClauseSource>> GetConflicts( IEnumerable<ClauseSource> availableClauses,
																	 IEnumerable<ClauseSource> clausesToCheck,
																	 List<IEnumerable<ClauseSource>> scopeConflicts )
		{
			bool isScopeConflictsEmpty = scopeConflicts.Count == 0;
			var existConflicts = new List<IEnumerable<ClauseSource>>( scopeConflicts );
			var combinationsToCheck = new LinkedList<ConflictContext>();
			combinationsToCheck.AddLast( new ConflictContext( availableClauses, clausesToCheck, true, true ) );
			foreach( ConflictResult conflictResult in GetMutualConflicts( combinationsToCheck ) )
			{
				// Precedence reads this as (first pass and optimal) or (no earlier conflict is a
				// subset of this one). For example, a known conflict {A, B} rejects a new {A, B,
				// C}.
				if( isScopeConflictsEmpty && conflictResult.IsOptimal ||
					!existConflicts.Any( c => IsFirstCollectionSubsetOfSecond( c, conflictResult.Conflict ) ) )
				{
					IEnumerable<ClauseSource> conflict = conflictResult.IsOptimal
															 ? conflictResult.Conflict
															 : OptimizeConflict( conflictResult.Conflict );
					existConflicts.Add( conflict );
					yield return conflict;
				}
			}
		}

		private bool InitSolverWithClauses( IEnumerable<ClauseSource> source )
		{
			// Each check starts from an empty solver, which is why OptimizeConflict may reuse the
			// solver between results without harm.
			_solver.Clean();
			return source.All( AddClauses );
		}

		private bool AddClauses( ClauseSource clauseSource )
		{
			// All stops at the first clause the solver rejects, so false can leave earlier clauses
			// loaded. Callers therefore restore a snapshot or clean afterwards.
			return clauseSource.GetClauses().All( clause => _solver.AddClause( clause, _booleanVariableContext ) );
		}

		/// <summary>
		/// Halving search for the clause source whose addition, in list order, first makes
		/// solverState unsatisfiable. It relies on solverState plus all of sourceToCheck being
		/// unsatisfiable, which GetFirstConflictedClause ensures.
		/// </summary>
		private ClauseSource DeepSearchConflictedClause( IEnumerable<ClauseSource> sourceToCheck, Stateshot solverState )
		{
			// Takes the larger half: 5 sources give 2 + 1 = 3, and 4 give 2.
			int clausesToTake = sourceToCheck.Count() / 2 + sourceToCheck.Count() % 2;
			IEnumerable<ClauseSource> sourceSubsetToAdd = sourceToCheck.Take( clausesToTake );
			if( sourceSubsetToAdd.All( AddClauses ) && _solver.Solve() )
			{
				// The first half fits, so it stays loaded and the search moves to the rest from a
				// snapshot that includes it.
				return DeepSearchConflictedClause( sourceToCheck.Skip( clausesToTake ), _solver.CreateStateSnapshot() );
			}

			if( sourceSubsetToAdd.Count() == 1 )
			{
				return sourceSubsetToAdd.First();
			}

			// Removes whatever the failing half added before narrowing to that half.
			_solver.SetStateSnapshot( solverState );
			return DeepSearchConflictedClause( sourceSubsetToAdd, solverState );
		}

		/// <summary>
		/// Returns null when there are no candidates or when all of them fit alongside the clauses
		/// already loaded.
		/// </summary>
		private ClauseSource GetFirstConflictedClause( IEnumerable<ClauseSource> availableClauses )
		{
			ClauseSource result = null;
			if( availableClauses.Any() )
			{
				Stateshot solverState = _solver.CreateStateSnapshot();
				if( !availableClauses.All( AddClauses ) || !_solver.Solve() )
				{
					_solver.SetStateSnapshot( solverState );
					result = DeepSearchConflictedClause( availableClauses, solverState );
				}
			}

			return result;
		}

		/// <summary>
		/// Each context pairs a set that must be kept (SourcesToCheck) with candidates that may
		/// join it (AvailableClauses). An unsatisfiable kept set is a conflict. Otherwise the first
		/// candidate that breaks it splits the work into a branch that keeps that candidate, run
		/// next, and a branch that drops it.
		/// </summary>
		private IEnumerable<ConflictResult> GetMutualConflicts( LinkedList<ConflictContext> combinationsToCheck )
		{
			while( combinationsToCheck.Count != 0 )
			{
				ConflictContext currentCombination = combinationsToCheck.First.Value;
				combinationsToCheck.RemoveFirst();
				if( !( InitSolverWithClauses( currentCombination.SourcesToCheck ) && _solver.Solve() ) &&
					currentCombination.SourcesToCheck.Any() )
				{
					yield return new ConflictResult( currentCombination.SourcesToCheck, currentCombination.IsOptimal );
				}
				else
				{
					ClauseSource conflictedClause = GetFirstConflictedClause( currentCombination.AvailableClauses );
					if( conflictedClause != null )
					{
						IEnumerable<ClauseSource> newAvailableCombination = currentCombination.AvailableClauses
																							  .Except( new[] { conflictedClause } );
						var newCheckedCombination = new List<ClauseSource>( currentCombination.SourcesToCheck )
						{
							conflictedClause
						};

						if( newAvailableCombination.Any() )
						{
							// Dropping branches under an optimal parent go to the front and stay
							// optimal. Others go to the back unmarked and run after all front
							// work.
							if( currentCombination.IsOptimalConflictParent )
							{
								combinationsToCheck.AddFirst( new ConflictContext( newAvailableCombination,
																				   currentCombination.SourcesToCheck,
																				   true,
																				   true ) );
							}
							else
							{
								combinationsToCheck.AddLast( new ConflictContext( newAvailableCombination,
																				  currentCombination.SourcesToCheck,
																				  false,
																				  false ) );
							}

							combinationsToCheck.AddFirst( new ConflictContext( newAvailableCombination,
																			   newCheckedCombination,
																			   false,
																			   currentCombination.IsOptimal ) );
						}
						else
						{
							// That last candidate was the one that broke the kept set, so the kept
							// set plus it is unsatisfiable.
							yield return new ConflictResult( newCheckedCombination, currentCombination.IsOptimal );
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps only sources without which the rest becomes satisfiable. In {A, B, C} where only A
		/// and B clash, removing C still leaves an unsatisfiable set, so C is dropped.
		/// </summary>
		private IEnumerable<ClauseSource> OptimizeConflict( IEnumerable<ClauseSource> conflict )
		{
			return conflict.Where( clauseSource => InitSolverWithClauses( conflict.Except( new[] { clauseSource } ) ) &&
												   _solver.Solve() )
						   .ToList();
		}

		private static bool IsFirstCollectionSubsetOfSecond<T>( IEnumerable<T> first, IEnumerable<T> second )
		{
			return first.Intersect( second ).Count() == first.Count();
		}

		#endregion // Private Methods

		#region IDisposable memebers
		/// <inheritdoc />
		public void Dispose()
		{
			Dispose( true );
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
		/// <param name="disposing">Determines whether the dispose method from <see cref="IDisposable"/> was called explicitly or was called by the finalizer.</param>
		private void Dispose( bool disposing )
		{
			if( !_disposed )
			{
				if( disposing )
				{
					_solver?.Dispose();
				}

				_disposed = true;
			}
		}
		#endregion

		#region Private Classes

		/// <summary>
		/// An unsatisfiable set, plus whether it may be yielded without passing through
		/// OptimizeConflict.
		/// </summary>
		private class ConflictResult
		{
			#region Internal Properties

			internal IEnumerable<ClauseSource>	Conflict		{ get; }
			internal bool						IsOptimal		{ get; }

			#endregion // Internal Properties

			#region Construction

			internal ConflictResult( IEnumerable<ClauseSource> conflict, bool isOptimal )
			{
				Conflict = conflict;
				IsOptimal = isOptimal;
			}

			#endregion // Construction
		}

		private class ConflictContext
		{
			#region Internal Properties

			internal IEnumerable<ClauseSource>	AvailableClauses					{ get; }
			internal IEnumerable<ClauseSource>	SourcesToCheck						{ get; }
			/// <summary>
			/// When set, the dropping branch from this context is searched ahead of other work and
			/// stays optimal.
			/// </summary>
			internal bool						IsOptimalConflictParent				{ get; }
			internal bool						IsOptimal							{ get; }

			#endregion // Internal Properties

			#region Construction

			internal ConflictContext( IEnumerable<ClauseSource> availableClauses,
									  IEnumerable<ClauseSource> sourcesToCheck,
									  bool isOptimalConflictParent,
									  bool isOptimal )
			{
				AvailableClauses = availableClauses;
				SourcesToCheck = sourcesToCheck;
				IsOptimalConflictParent = isOptimalConflictParent;
				IsOptimal = isOptimal;
			}

			#endregion // Construction
		}

		#endregion // Private Classes
	}
}
