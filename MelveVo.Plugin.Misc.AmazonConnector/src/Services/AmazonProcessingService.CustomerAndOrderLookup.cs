/*
 * Links Amazon data to nopCommerce records: one method finds or creates a registered customer for
 * an email address, and the other maps Amazon order IDs to existing Nop orders through their order
 * notes. Customer creation runs in a fixed order, inserting the customer first so its Id exists
 * for the password row and role mappings that follow. Order lookup matches notes whose whole text
 * equals AmazonOrderNotePrefix plus an Amazon ID, then loads the matching orders with a single
 * GetOrdersByIdsAsync call. Both methods write debug output through LogMessageAsync only when
 * debugInfoEnabled is set.
 */
using System.Security.Cryptography;
using System.Text;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;

namespace MelveVo.Plugin.Misc.AmazonConnector.Services;

public partial class AmazonProcessingService : IAmazonProcessingService
{
    /// <summary>
    /// Looks up an existing <see cref="Customer"/> by email or inserts a new one as a registered customer. If found in the deleted state, the deleted flag will be cleared.
    /// </summary>
    /// <param name="email">The customer's email address.</param>
    /// <param name="storeId">The identifier of the store where the customer was registered.</param>
    /// <returns>An existing <see cref="Customer"/> that may or may not have been marked as deleted, or a new <see cref="Customer"/> that was inserted.</returns>
    public async Task<Customer> GetOrCreateCustomerByEmailAsync(string email, int storeId)
    {
        // A null, empty or whitespace email returns null without any lookup, so callers must
        // handle a null customer.
        if (string.IsNullOrWhiteSpace(email)) return null;

        if (debugInfoEnabled)
            await LogMessageAsync(
                $"Looking up customer by '{email}'. If not found, a new customer will be inserted with StoreId '{storeId}'.");

        // Trimming happens after the debug message, so the logged value may still carry
        // surrounding spaces, but the trimmed value is what is searched for and stored.
        email = email.Trim();
        var customer = await _customerService.GetCustomerByEmailAsync(email);
        if (customer is not null)
        {
            // A soft-deleted match is revived and saved, so no second customer is made with the
            // same email; an existing customer is returned without any role or password changes.
            if (customer.Deleted)
            {
                // Clear the deleted flag.
                customer.Deleted = false;
                await _customerService.UpdateCustomerAsync(customer);
            }

            return customer;
        }

        // Attempt to insert the minimum information for a customer.
        customer = new Customer()
        {
            CustomerGuid = Guid.NewGuid(),
            Email = email,
            Username = email,
            VendorId = 0,
            AdminComment = "Created by MyAmazonStore.",
            IsTaxExempt = false,
            Active = true,
            CreatedOnUtc = DateTime.UtcNow,
            LastActivityDateUtc = DateTime.UtcNow,
            RegisteredInStoreId = storeId
        };
        // This insert must come before the password and role mappings, because those rows
        // reference customer.Id.
        await _customerService.InsertCustomerAsync(customer);

        // Insert a random password based on default settings.
        var randomPassword = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
        var customerPassword = new CustomerPassword()
        {
            CustomerId = customer.Id,
            PasswordFormat = _customerSettings.DefaultPasswordFormat,
            CreatedOnUtc = DateTime.UtcNow
        };

        // The stored form follows the store's default format; a format not listed here leaves
        // Password unset when the row is inserted.
        switch (_customerSettings.DefaultPasswordFormat)
        {
            case PasswordFormat.Clear:
                customerPassword.Password = randomPassword;
                break;
            case PasswordFormat.Encrypted:
                customerPassword.Password =
                    _encryptionService.EncryptText(randomPassword);
                break;
            case PasswordFormat.Hashed:
                var saltKey = _encryptionService.CreateSaltKey(5);
                customerPassword.PasswordSalt = saltKey;
                customerPassword.Password = _encryptionService.CreatePasswordHash(randomPassword, saltKey,
                    _customerSettings.HashedPasswordFormat);
                break;
        }

        await _customerService.InsertCustomerPasswordAsync(customerPassword);

        // Register the customer and drop the guest role.
        var registeredRole =
            await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName);

        // Throwing here leaves the customer and its password row already inserted, without the
        // Registered role.
        if (registeredRole is null)
            throw new NopException("Could not determine the default customer role.");

        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping
            { CustomerId = customer.Id, CustomerRoleId = registeredRole.Id });

        // Roles are read again after Registered is added, and the Guests role is removed only if
        // the customer currently has it.
        var guestRole =
        (await _customerService.GetCustomerRolesAsync(customer)).FirstOrDefault(cr =>
            cr.SystemName == NopCustomerDefaults.GuestsRoleName);
        if (guestRole is not null)
        {
            await _customerService.RemoveCustomerRoleMappingAsync(customer, guestRole);
        }

        // The "Amazon" role is created as a system role on first use and reused on later calls, so
        // every new customer from this method ends up in it.
        var amazonCustomerRole = await _customerService.GetCustomerRoleBySystemNameAsync("Amazon");
        if (amazonCustomerRole is null)
        {
            amazonCustomerRole = new CustomerRole
            {
                Name = "Amazon",
                Active = true,
                IsSystemRole = true,
                SystemName = "Amazon"
            };

            await _customerService.InsertCustomerRoleAsync(amazonCustomerRole);
        }

        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping
            { CustomerId = customer.Id, CustomerRoleId = amazonCustomerRole.Id });

        return customer;
    }

    /// <summary>
    /// Retrieves a list of orders in Nop that correspond to the given list of Amazon order IDs.
    /// </summary>
    /// <param name="amazonOrderIds">A list of Amazon order IDs.</param>
    /// <returns>A dictionary of Amazon order IDs and NopCommerce orders.</returns>
    public async Task<Dictionary<string, Order>> GetOrdersByAmazonOrderIdsAsync(IList<string> amazonOrderIds)
    {
        var amazonOrders = new Dictionary<string, Order>();

        // An empty list skips all querying and returns an empty dictionary; a null list throws
        // from Any.
        if (amazonOrderIds.Any())
        {
            var orderLogs = new StringBuilder();

            if (debugInfoEnabled)
                orderLogs.AppendLine(
                    $"Querying completed Amazon order IDs in Nop based upon recently received Amazon order IDs ( {string.Join(", ", amazonOrderIds)} ).");

            try
            {
                orderLogs.AppendLine("Querying order notes.");

                // For an Amazon ID "123", only a note whose entire text is the prefix followed by
                // "123" matches; notes with any extra text are not found.
                var formattedAmazonIds = amazonOrderIds.Select(s => $"{AmazonOrderNotePrefix}{s}").ToList();

                var orderNotesQuery = from note in _orderNoteRepository.Table
                                      where formattedAmazonIds.Contains(note.Note)
                                      select note;

                var amazonOrderIdByOrderId = new Dictionary<int, string>();

                foreach (var orderNote in orderNotesQuery)
                {
                    // TryAdd keeps the first matching note per Nop order, so an order carrying two
                    // Amazon-ID notes maps only to the first one enumerated.
                    amazonOrderIdByOrderId.TryAdd(orderNote.OrderId,
                        orderNote.Note.Replace(AmazonOrderNotePrefix, ""));
                }

                if (amazonOrderIdByOrderId.Any())
                {
                    var orders =
                        await _orderService.GetOrdersByIdsAsync(amazonOrderIdByOrderId.Select(o => o.Key).ToArray());

                    foreach (var o in amazonOrderIdByOrderId)
                    {
                        var amazonOrderId = o.Value;
                        var orderId = o.Key;

                        // When several Nop orders carry the same Amazon ID, the first one reached
                        // wins, so the result holds at most one order per Amazon ID.
                        if (!amazonOrders.ContainsKey(amazonOrderId))
                        {
                            var order = orders.FirstOrDefault(o => o.Id == orderId);
                            // An order ID that GetOrdersByIdsAsync did not return is skipped,
                            // leaving that Amazon ID out of the result.
                            if (order != null)
                            {
                                amazonOrders.Add(amazonOrderId, order);
                            }
                        }
                    }
                }

                orderLogs.AppendLine("Finished querying completed order IDs in Nop.");
            }
            catch (Exception ex)
            {
                if (debugInfoEnabled) orderLogs.AppendLine($"       Error querying order IDs: {ex.Message}");

                // The exception is rethrown with its original stack trace, so callers still see
                // the failure.
                throw;
            }

            if (debugInfoEnabled)
            {
                orderLogs.AppendLine("  Matching recently received Amazon order IDs to Nop order IDs to help prevent duplicate orders in Nop.");
                foreach (var anAmazonOrder in amazonOrders)
                {
                    orderLogs.AppendLine(
                        $"       Amazon order ID {anAmazonOrder.Key} converted to Nop Order ID {anAmazonOrder.Value.Id}.");
                }

                // All gathered lines go out as one log entry, including the progress lines added
                // above.
                await LogMessageAsync(orderLogs.ToString());
            }
        }

        return amazonOrders;
    }
}
