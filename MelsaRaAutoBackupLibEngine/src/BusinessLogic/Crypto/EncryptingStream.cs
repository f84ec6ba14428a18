using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;
using MelsaRa.AutoBackup.LibEngine.Properties;
using MelsaRa.AutoBackup.LibEngine.Sync;

namespace MelsaRa.AutoBackup.LibEngine.BusinessLogic.Crypto
{
    /// <summary>
    /// Writing stream: takes plain bytes, delivers the complete cipher file to the output stream
    /// (header, optional metadata block, chunks). No seeking, so reading from a cloud upload is possible.
    /// </summary>
    public sealed class EncryptingStream : Stream
    {
        private readonly Stream                 _output;
        private readonly bool                   _leaveOpen;
        private readonly EncryptedFileHeader     _header;
        private readonly AesGcm                 _gcm;
        private readonly byte[]                 _fileKey;
        private readonly byte[]                 _buffer;
        private readonly long                   _plainLength;
        private readonly long                   _chunkCount;
        private readonly int                    _metadataLength;

        private int                             _bufferUsed;
        private long                            _chunkIndex;
        private long                            _written;
        private bool                            _finished;
        private bool                            _disposed;

        /// <summary>Creates an encrypting stream and writes the file header to <paramref name="output"/>.</summary>
        /// <param name="output">Target stream; is not closed by <see cref="Dispose"/> when <paramref name="leaveOpen"/> is <c>true</c>.</param>
        /// <param name="vault">Vault the file header is created for.</param>
        /// <param name="plainLength">Exact plain length; must match the content written.</param>
        /// <param name="sourceLastWriteUtc">Source file's last write time, stored in the header.</param>
        /// <param name="contentMac">Optional content MAC, stored in the header.</param>
        /// <param name="chunkSize">Plaintext block size; <c>null</c> uses <see cref="Vault.ChunkSize"/>.</param>
        /// <param name="leaveOpen">When <c>true</c>, keeps <paramref name="output"/> open after <see cref="Dispose"/>.</param>
        /// <param name="metadata">
        /// Encrypted per-file metadata (see <see cref="FileMetadata"/>). Stored right after the header,
        /// before the chunks, under its own tag.
        /// </param>
        public EncryptingStream(Stream output, Vault vault, long plainLength,
                                DateTime sourceLastWriteUtc = default, byte[]? contentMac = null,
                                int? chunkSize = null, bool leaveOpen = false,
                                FileMetadata? metadata = null)
        {
            _output     = output ?? throw new ArgumentNullException(nameof(output));
            if (vault is null) throw new ArgumentNullException(nameof(vault));
            if (plainLength < 0) throw new ArgumentOutOfRangeException(nameof(plainLength));
            _leaveOpen   = leaveOpen;
            _plainLength = plainLength;

            // The chunk size is checked before anything is written, so a bad size leaves the
            // output untouched.
            int cs = chunkSize ?? vault.ChunkSize;
            VaultFormat.EnsureChunkSize(cs);

            // The metadata is serialized before the header because the header records whether a
            // metadata block follows.
            byte[]? metadataPlain = metadata?.ToBytes();
            _metadataLength       = metadataPlain?.Length ?? 0;

            // Each file gets its own fresh 256-bit key. The header is built from it together with
            // the vault.
            _fileKey = RandomNumberGenerator.GetBytes(VaultFormat.KeySize);
            _header  = EncryptedFileHeader.Create(vault, _fileKey, plainLength, cs,
                                                  sourceLastWriteUtc, contentMac,
                                                  metadataPlain != null);
            // Write uses the chunk count to hold back the last chunk until Finish.
            _chunkCount = _header.ChunkCount;
            // The tag size is 16 bytes, matching every tag array below. The key array stays alive
            // and is zeroed only in Dispose.
            _gcm        = new AesGcm(_fileKey, VaultFormat.TagSize);
            _buffer     = new byte[cs];

            // The header goes out in the constructor, so the output order is always header, then
            // metadata, then chunks.
            _output.Write(_header.Bytes, 0, _header.Bytes.Length);
            if (metadataPlain != null) WriteMetadata(metadataPlain);
        }

        /// <summary>
        /// The block layout is a 4-byte little-endian length, the ciphertext, then a 16-byte tag. A
        /// 15-byte record takes 4 + 15 + 16 = 35 bytes. The AAD depends on the plain length.
        /// </summary>
        private void WriteMetadata(byte[] plain)
        {
            byte[] cipher = new byte[plain.Length];
            byte[] tag    = new byte[VaultFormat.TagSize];

            _gcm.Encrypt(_header.MetadataNonce(), plain, cipher, tag, _header.MetadataAad(plain.Length));

            byte[] lengthField = new byte[VaultFormat.MetadataLengthPrefixSize];
            BinaryPrimitives.WriteInt32LittleEndian(lengthField, plain.Length);
            _output.Write(lengthField, 0, lengthField.Length);
            _output.Write(cipher, 0, cipher.Length);
            _output.Write(tag, 0, tag.Length);

            // Wipes the serialized record, which only this stream holds.
            CryptographicOperations.ZeroMemory(plain);
        }

        /// <summary> Total length of the cipher file this stream writes. </summary>
        public long CipherLength => VaultFormat.CipherLength(_plainLength, _header.ChunkSize, _metadataLength);

        /// <inheritdoc />
        public override bool CanRead   => false;

        /// <inheritdoc />
        public override bool CanSeek   => false;

        /// <inheritdoc />
        public override bool CanWrite  => !_disposed;

        /// <inheritdoc />
        public override long Length    => _plainLength;

        /// <inheritdoc />
        public override long Position
        {
            // Counts plain bytes accepted, not bytes sent to the output, which also carries the
            // header, tags and metadata.
            get => _written;
            set => throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override void Write(byte[] buffer, int offset, int count) => Write(buffer.AsSpan(offset, count));

        /// <inheritdoc />
        public override void Write(ReadOnlySpan<byte> buffer)
        {
            ThrowIfDisposed();
            if (_finished) throw new InvalidOperationException(EngineText.StreamAlreadyFinished());
            // The check runs before any byte is copied, so an oversized write is rejected whole
            // and leaves the state unchanged.
            if (_written + buffer.Length > _plainLength)
                throw new SourceChangedWhileCopyingException(EngineText.SourceGrewWhileCopying());

            while (!buffer.IsEmpty)
            {
                int take = Math.Min(_buffer.Length - _bufferUsed, buffer.Length);
                buffer.Slice(0, take).CopyTo(_buffer.AsSpan(_bufferUsed));
                _bufferUsed += take;
                _written    += take;
                buffer       = buffer.Slice(take);

                // Only flush once more chunks follow. The last, possibly incomplete chunk is only
                // emitted in Finish, because its AAD flags it as final.
                if (_bufferUsed == _buffer.Length && _chunkIndex + 1 < _chunkCount)
                    FlushChunk(isLast: false);
            }
        }

        /// <inheritdoc />
        public override void WriteByte(byte value)
        {
            Span<byte> single = stackalloc byte[1];
            single[0] = value;
            Write(single);
        }

        /// <inheritdoc />
        public override void Flush() => _output.Flush();

        /// <summary>
        /// GCM ciphertext is as long as the plaintext. A full 65536-byte chunk therefore emits
        /// 65536 + 16 = 65552 bytes. The index advances so the next chunk gets its own nonce and
        /// AAD.
        /// </summary>
        private void FlushChunk(bool isLast)
        {
            byte[] cipher = new byte[_bufferUsed];
            byte[] tag    = new byte[VaultFormat.TagSize];
            _gcm.Encrypt(_header.ChunkNonce(_chunkIndex), _buffer.AsSpan(0, _bufferUsed),
                         cipher, tag, _header.ChunkAad(_chunkIndex, isLast));
            _output.Write(cipher, 0, cipher.Length);
            _output.Write(tag, 0, tag.Length);
            _bufferUsed = 0;
            _chunkIndex++;
        }

        /// <summary> Writes the last chunk. Must be called exactly once after all data has been written. </summary>
        public void Finish()
        {
            // A repeated call returns before any check, even after Dispose.
            if (_finished) return;
            ThrowIfDisposed();
            // Write already refuses growth, so only a shortfall can be caught here.
            if (_written != _plainLength)
                throw new SourceChangedWhileCopyingException(
                    EngineText.SourceShrankWhileCopying(_written, _plainLength));

            // When the header counts no chunks, no chunk is written at all, not even an empty
            // final one.
            if (_chunkCount > 0)
                FlushChunk(isLast: true);

            _finished = true;
            _output.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose never calls Finish. Finish must come first, or the output lacks its final
            // chunk.
            if (_disposed) { base.Dispose(disposing); return; }
            _disposed = true;

            _gcm.Dispose();
            CryptographicOperations.ZeroMemory(_fileKey);
            // Wipes plaintext that may still be waiting in the buffer.
            CryptographicOperations.ZeroMemory(_buffer);

            // The output is closed only on an explicit dispose without leaveOpen.
            if (disposing && !_leaveOpen)
                _output.Dispose();

            base.Dispose(disposing);
        }

        private void ThrowIfDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(EncryptingStream));
        }

        /// <inheritdoc />
        public override int Read(byte[] buffer, int offset, int count)
            => throw new NotSupportedException();
        /// <inheritdoc />
        public override long Seek(long offset, SeekOrigin origin)
            => throw new NotSupportedException();
        /// <inheritdoc />
        public override void SetLength(long value)
            => throw new NotSupportedException();
    }
}
