using Aras.Server.Core.Configurator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Configurator
{
    /// <summary>
    /// The SatBooleanVariableContext class (SAT - Boolean Satisfiability Problem)
    /// It encapsulates details concerning the organization of binding between boolean and predicate presentations.
    /// It allows to convert a predicate term in a unique boolean variable, and vice versa.
    /// </summary>
    internal class SatBooleanVariableContext
    {
        /// <summary>
        /// Forward map: each distinct term gets exactly one id, so repeated conversion of an equal
        /// term yields the same variable. Lookup relies on the term's equality and hash code.
        /// </summary>
        private Dictionary<ExpressionTerm, String> _storage;
        /// <summary>
        /// Reverse map must always hold the same pairs as the forward map, inverted; both are
        /// updated together and never removed from.
        /// </summary>
        private Dictionary<String, ExpressionTerm> _reverseStorage;
        /// <summary>
        /// Index from left operand to every id whose term has that operand, so lookups by operand
        /// avoid scanning all terms.
        /// </summary>
        private Dictionary<ITermOperand, HashSet<String>> _indexedLeftOperands;

        #region  Constructor

        internal SatBooleanVariableContext()
        {
            _storage = new Dictionary<ExpressionTerm, String>();
            _reverseStorage = new Dictionary<String, ExpressionTerm>();
            _indexedLeftOperands = new Dictionary<ITermOperand, HashSet<String>>();
        }

        #endregion

        #region  Services

        /// <summary>
        /// Convert expression term to boolean value
        /// </summary>
        /// <param name="term">Expression term</param>
        /// <returns>Boolean value</returns>
        internal String ConvertToBoolean(ExpressionTerm term)
        {
            if (term == null)
            {
                throw new ArgumentNullException(nameof(term));
            }

            // Returning the existing id keeps the mapping one-to-one; a second Add for the same
            // term would throw.
            if (_storage.ContainsKey(term))
            {
                return _storage[term];
            }

            // Ids are 32 lowercase hex characters with no dashes; a collision would make the
            // reverse Add throw.
            String binding = NewGuid();
            _storage.Add(term, binding);
            _reverseStorage.Add(binding, term);

            #region  Indexer for operand left

            // A null left operand would make the dictionary lookup below throw after the term is
            // already stored, leaving the index out of step with the two maps.
            ITermOperand operand_0 = term.OperandLeft;
            if (!_indexedLeftOperands.ContainsKey(operand_0))
            {
                _indexedLeftOperands.Add(operand_0, new HashSet<String>() { binding });
            }
            else
            {
                _indexedLeftOperands[operand_0].Add(binding);
            }

            #endregion

            return binding;
        }

        /// <summary>
        /// Convert enumerable expression terms to boolean value
        /// </summary>
        /// <param name="terms">Expression terms</param>
        /// <returns>Collection of boolean values</returns>
        internal IEnumerable<String> ConvertToBoolean(IList<ExpressionTerm> terms)
        {
            if (terms == null)
            {
                throw new ArgumentNullException(nameof(terms));
            }

            // Deferred: terms are converted, and new ids registered, only while the result is
            // enumerated; enumerating twice repeats the work but yields the same ids.
            foreach (var term in terms)
            {
                yield return ConvertToBoolean(term);
            }
        }

        /// <summary>
        /// Convert boolean value to expression term
        /// </summary>
        /// <param name="booleanId">Boolean value</param>
        /// <returns>Expression term</returns>
        internal ExpressionTerm ConvertToTerm(String booleanId)
        {
            if (string.IsNullOrEmpty(booleanId))
            {
                throw new ArgumentNullException(nameof(booleanId));
            }

            // Unknown ids give null rather than an exception, so callers must handle null terms.
            return _reverseStorage.ContainsKey(booleanId) ? _reverseStorage[booleanId] : null;
        }

        /// <summary>
        /// Convert enumerable number of boolean value to expression term
        /// </summary>
        /// <param name="booleanIds">Boolean values</param>
        /// <returns>Expression term</returns>
        internal IEnumerable<ExpressionTerm> ConvertToTerm(IEnumerable<String> booleanIds)
        {
            if (booleanIds == null)
            {
                throw new ArgumentNullException(nameof(booleanIds));
            }

            // Deferred like the other overload; a null or empty id throws only when reached during
            // enumeration.
            foreach (var booleanId in booleanIds)
            {
                yield return ConvertToTerm(booleanId);
            }
        }

        /// <summary>
        /// Lookup all boolean values by left operand from collection of available boolean values
        /// </summary>
        /// <param name="operandLeft">Term operand</param>
        /// <returns>Number of boolean values that match templates</returns>
        internal IEnumerable<String> LookupBooleanByOperandLeft(ITermOperand operandLeft)
        {
            if (operandLeft == null)
            {
                throw new ArgumentNullException(nameof(operandLeft));
            }

            #region  Lookup using indexed operands

            if (!_indexedLeftOperands.ContainsKey(operandLeft))
            {
                // Null, not an empty sequence, when the operand was never indexed.
                return null;
            }

            // Returns the live internal set; a caller casting and mutating it would alter the
            // index, and later conversions show up in it.
            return _indexedLeftOperands[operandLeft];

            #endregion
        }

        /// <summary>
        /// Lookup all boolean values by collection of left operand from collection of available boolean values
        /// </summary>
        /// <param name="operandLeft">Collection of term operands</param>
        /// <returns>Number of boolean values that match templates</returns>
        internal IEnumerable<String> LookupBooleanByOperandLeft(IEnumerable<ITermOperand> operandLeft)
        {
            if (operandLeft == null)
            {
                throw new ArgumentNullException(nameof(operandLeft));
            }

            // Operands with no index entry are skipped, so the result is empty rather than null
            // when nothing matches.
            return operandLeft
                .Select(LookupBooleanByOperandLeft)
                .Where(booleanCollection => booleanCollection != null)
                .SelectMany(booleanIds => booleanIds);
        }

        /// <summary>
        /// Creates snapshot of the current state of boolean variable context.
        /// </summary>
        /// <returns>Boolean variable context state snapshot.</returns>
        internal ISatBooleanVariableContextStateSnapshot CreateStateSnapshot()
        {   
            // The snapshot copies the dictionaries and index sets, so later conversions do not
            // change it; terms themselves are shared references.
            return new SatBooleanVariableContextStateSnapshot(_storage, _reverseStorage, _indexedLeftOperands);
        }

        /// <summary>
        /// Sets boolean variable context state using state snapshot.
        /// </summary>
        /// <param name="stateSnapshot">Boolean variable context state snapshot.</param>
        internal void SetStateSnapshot(ISatBooleanVariableContextStateSnapshot stateSnapshot)
        {
            if (stateSnapshot == null)
            {
                throw new ArgumentNullException(nameof(stateSnapshot));
            }

            // Only snapshots created by this class carry the internal dictionaries needed to
            // restore state.
            if (!(stateSnapshot is SatBooleanVariableContextStateSnapshot snapshot))
            {
                throw new NotSupportedException("Unsupported state snapshot type");
            }

            // Copied again so the same snapshot can be restored many times without later changes
            // leaking back into it.
            _storage = snapshot.Storage.ToDictionary(key => key.Key, elem => elem.Value);
            _reverseStorage = snapshot.ReverseStorage.ToDictionary(key => key.Key, elem => elem.Value);
            _indexedLeftOperands = snapshot.IndexedLeftOperands.ToDictionary(key => key.Key, elem => new HashSet<String>(elem.Value));
        }

        #endregion

        #region  Private methods

        /// <summary>
        /// Generates a new Id for binding predicate and boolean variable
        /// </summary>
        private static String NewGuid()
        {
            return Guid.NewGuid().ToString("n");
        }

        #endregion

        #region SatBooleanVariableContextStateSnapshot

        private class SatBooleanVariableContextStateSnapshot : ISatBooleanVariableContextStateSnapshot
        {
            internal Dictionary<ExpressionTerm, String> Storage { get; }
            internal Dictionary<String, ExpressionTerm> ReverseStorage { get; }
            internal Dictionary<ITermOperand, HashSet<String>> IndexedLeftOperands { get; }
            
            internal SatBooleanVariableContextStateSnapshot(
                Dictionary<ExpressionTerm, String> storage,
                Dictionary<String, ExpressionTerm> reverseStorage,
                Dictionary<ITermOperand, HashSet<String>> indexedLeftOperands)
            {
                // Each dictionary is copied, and each index set duplicated, so the snapshot stays
                // fixed while the context keeps changing.
                Storage = storage
                    .ToDictionary(key => key.Key, elem => elem.Value);
                ReverseStorage = reverseStorage
                    .ToDictionary(key => key.Key, elem => elem.Value);
                IndexedLeftOperands = indexedLeftOperands
                    .ToDictionary(key => key.Key, elem => new HashSet<String>(elem.Value));
            }
        }

        #endregion
    }
}
